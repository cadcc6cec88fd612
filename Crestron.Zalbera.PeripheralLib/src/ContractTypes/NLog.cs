namespace Crestron.Zalbera.PeripheralLib.ContractTypes {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute("nlog", Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NLogConfiguration {
        
        private object[] itemsField;
        
        private bool autoReloadField;
        
        private bool autoReloadFieldSpecified;
        
        private bool internalLogToConsoleField;
        
        private bool internalLogToConsoleFieldSpecified;
        
        private bool internalLogToConsoleErrorField;
        
        private bool internalLogToConsoleErrorFieldSpecified;
        
        private string internalLogFileField;
        
        private NLogLevel internalLogLevelField;
        
        private bool internalLogLevelFieldSpecified;
        
        private NLogLevel globalThresholdField;
        
        private bool globalThresholdFieldSpecified;
        
        private bool throwExceptionsField;
        
        private bool throwExceptionsFieldSpecified;
        
        private bool throwConfigExceptionsField;
        
        private bool throwConfigExceptionsFieldSpecified;
        
        private bool keepVariablesOnReloadField;
        
        private bool keepVariablesOnReloadFieldSpecified;
        
        private bool internalLogToTraceField;
        
        private bool internalLogToTraceFieldSpecified;
        
        private bool internalLogIncludeTimestampField;
        
        private bool internalLogIncludeTimestampFieldSpecified;
        
        private bool useInvariantCultureField;
        
        private bool useInvariantCultureFieldSpecified;
        
        private bool parseMessageTemplatesField;
        
        private bool parseMessageTemplatesFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("extensions", typeof(NLogExtensions))]
        [System.Xml.Serialization.XmlElementAttribute("include", typeof(NLogInclude))]
        [System.Xml.Serialization.XmlElementAttribute("rules", typeof(NLogRules))]
        [System.Xml.Serialization.XmlElementAttribute("targets", typeof(NLogTargets))]
        [System.Xml.Serialization.XmlElementAttribute("time", typeof(TimeSource))]
        [System.Xml.Serialization.XmlElementAttribute("variable", typeof(NLogVariable))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool autoReload {
            get {
                return this.autoReloadField;
            }
            set {
                this.autoReloadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool autoReloadSpecified {
            get {
                return this.autoReloadFieldSpecified;
            }
            set {
                this.autoReloadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool internalLogToConsole {
            get {
                return this.internalLogToConsoleField;
            }
            set {
                this.internalLogToConsoleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool internalLogToConsoleSpecified {
            get {
                return this.internalLogToConsoleFieldSpecified;
            }
            set {
                this.internalLogToConsoleFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool internalLogToConsoleError {
            get {
                return this.internalLogToConsoleErrorField;
            }
            set {
                this.internalLogToConsoleErrorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool internalLogToConsoleErrorSpecified {
            get {
                return this.internalLogToConsoleErrorFieldSpecified;
            }
            set {
                this.internalLogToConsoleErrorFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string internalLogFile {
            get {
                return this.internalLogFileField;
            }
            set {
                this.internalLogFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLevel internalLogLevel {
            get {
                return this.internalLogLevelField;
            }
            set {
                this.internalLogLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool internalLogLevelSpecified {
            get {
                return this.internalLogLevelFieldSpecified;
            }
            set {
                this.internalLogLevelFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLevel globalThreshold {
            get {
                return this.globalThresholdField;
            }
            set {
                this.globalThresholdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool globalThresholdSpecified {
            get {
                return this.globalThresholdFieldSpecified;
            }
            set {
                this.globalThresholdFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool throwExceptions {
            get {
                return this.throwExceptionsField;
            }
            set {
                this.throwExceptionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool throwExceptionsSpecified {
            get {
                return this.throwExceptionsFieldSpecified;
            }
            set {
                this.throwExceptionsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool throwConfigExceptions {
            get {
                return this.throwConfigExceptionsField;
            }
            set {
                this.throwConfigExceptionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool throwConfigExceptionsSpecified {
            get {
                return this.throwConfigExceptionsFieldSpecified;
            }
            set {
                this.throwConfigExceptionsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool keepVariablesOnReload {
            get {
                return this.keepVariablesOnReloadField;
            }
            set {
                this.keepVariablesOnReloadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool keepVariablesOnReloadSpecified {
            get {
                return this.keepVariablesOnReloadFieldSpecified;
            }
            set {
                this.keepVariablesOnReloadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool internalLogToTrace {
            get {
                return this.internalLogToTraceField;
            }
            set {
                this.internalLogToTraceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool internalLogToTraceSpecified {
            get {
                return this.internalLogToTraceFieldSpecified;
            }
            set {
                this.internalLogToTraceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool internalLogIncludeTimestamp {
            get {
                return this.internalLogIncludeTimestampField;
            }
            set {
                this.internalLogIncludeTimestampField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool internalLogIncludeTimestampSpecified {
            get {
                return this.internalLogIncludeTimestampFieldSpecified;
            }
            set {
                this.internalLogIncludeTimestampFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool useInvariantCulture {
            get {
                return this.useInvariantCultureField;
            }
            set {
                this.useInvariantCultureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool useInvariantCultureSpecified {
            get {
                return this.useInvariantCultureFieldSpecified;
            }
            set {
                this.useInvariantCultureFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool parseMessageTemplates {
            get {
                return this.parseMessageTemplatesField;
            }
            set {
                this.parseMessageTemplatesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool parseMessageTemplatesSpecified {
            get {
                return this.parseMessageTemplatesFieldSpecified;
            }
            set {
                this.parseMessageTemplatesFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NLogExtensions {
        
        private NLogExtensionsAdd[] itemsField;

        [System.Xml.Serialization.XmlElementAttribute("add")]
        public NLogExtensionsAdd[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NLogExtensionsAdd {
        
        private string prefixField;
        
        private string assemblyFileField;
        
        private string assemblyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prefix {
            get {
                return this.prefixField;
            }
            set {
                this.prefixField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string assemblyFile {
            get {
                return this.assemblyFileField;
            }
            set {
                this.assemblyFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string assembly {
            get {
                return this.assemblyField;
            }
            set {
                this.assemblyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XmlLayout))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SimpleLayout))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Log4JXmlEventLayout))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LayoutWithHeaderAndFooter))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JsonLayout))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CsvLayout))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CompoundLayout))]
    public partial class Layout {
        
        private object[] itemsField;

        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NLogInclude {
        
        private string fileField;
        
        private bool ignoreErrorsField;

        public NLogInclude() {
            this.ignoreErrorsField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string file {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ignoreErrors {
            get {
                return this.ignoreErrorsField;
            }
            set {
                this.ignoreErrorsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NLogRules {
        
        private NLogLoggerRule[] loggerField;

        [System.Xml.Serialization.XmlElementAttribute("logger")]
        public NLogLoggerRule[] logger {
            get {
                return this.loggerField;
            }
            set {
                this.loggerField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NLogLoggerRule {
        
        private NLogFilters[] itemsField;
        
        private string nameField;
        
        private string levelsField;
        
        private NLogLevel minlevelField;
        
        private bool minlevelFieldSpecified;
        
        private NLogLevel maxlevelField;
        
        private bool maxlevelFieldSpecified;
        
        private NLogLevel levelField;
        
        private bool levelFieldSpecified;
        
        private string writeToField;
        
        private bool finalField;
        
        private bool enabledField;
        
        private string ruleNameField;

        public NLogLoggerRule() {
            this.finalField = false;
            this.enabledField = true;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("filters")]
        public NLogFilters[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string levels {
            get {
                return this.levelsField;
            }
            set {
                this.levelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLevel minlevel {
            get {
                return this.minlevelField;
            }
            set {
                this.minlevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool minlevelSpecified {
            get {
                return this.minlevelFieldSpecified;
            }
            set {
                this.minlevelFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLevel maxlevel {
            get {
                return this.maxlevelField;
            }
            set {
                this.maxlevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxlevelSpecified {
            get {
                return this.maxlevelFieldSpecified;
            }
            set {
                this.maxlevelFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLevel level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool levelSpecified {
            get {
                return this.levelFieldSpecified;
            }
            set {
                this.levelFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string writeTo {
            get {
                return this.writeToField;
            }
            set {
                this.writeToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool final {
            get {
                return this.finalField;
            }
            set {
                this.finalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ruleName {
            get {
                return this.ruleNameField;
            }
            set {
                this.ruleNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NLogFilters {
        
        private Filter[] itemsField;
        
        private FilterResult defaultActionField;
        
        private bool defaultActionFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("when", typeof(when))]
        [System.Xml.Serialization.XmlElementAttribute("whenContains", typeof(whenContains))]
        [System.Xml.Serialization.XmlElementAttribute("whenEqual", typeof(whenEqual))]
        [System.Xml.Serialization.XmlElementAttribute("whenNotContains", typeof(whenNotContains))]
        [System.Xml.Serialization.XmlElementAttribute("whenNotEqual", typeof(whenNotEqual))]
        [System.Xml.Serialization.XmlElementAttribute("whenRepeated", typeof(whenRepeated))]
        public Filter[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FilterResult defaultAction {
            get {
                return this.defaultActionField;
            }
            set {
                this.defaultActionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultActionSpecified {
            get {
                return this.defaultActionFieldSpecified;
            }
            set {
                this.defaultActionFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class when : Filter {
        
        private object[] itemsField;
        
        private FilterResult actionField;
        
        private bool actionFieldSpecified;
        
        private string conditionField;

        [System.Xml.Serialization.XmlElementAttribute("action", typeof(FilterResult))]
        [System.Xml.Serialization.XmlElementAttribute("condition", typeof(string))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FilterResult action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool actionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(whenRepeated))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(whenNotEqual))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(whenNotContains))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(whenEqual))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(whenContains))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(when))]
    public abstract partial class Filter {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class whenContains : Filter {
        
        private object[] itemsField;
        
        private FilterResult actionField;
        
        private bool actionFieldSpecified;
        
        private bool ignoreCaseField;
        
        private bool ignoreCaseFieldSpecified;
        
        private string layoutField;
        
        private string substringField;

        [System.Xml.Serialization.XmlElementAttribute("action", typeof(FilterResult))]
        [System.Xml.Serialization.XmlElementAttribute("ignoreCase", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("substring", typeof(string))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FilterResult action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool actionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ignoreCase {
            get {
                return this.ignoreCaseField;
            }
            set {
                this.ignoreCaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ignoreCaseSpecified {
            get {
                return this.ignoreCaseFieldSpecified;
            }
            set {
                this.ignoreCaseFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string layout {
            get {
                return this.layoutField;
            }
            set {
                this.layoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string substring {
            get {
                return this.substringField;
            }
            set {
                this.substringField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class whenEqual : Filter {
        
        private object[] itemsField;
        
        private FilterResult actionField;
        
        private bool actionFieldSpecified;
        
        private string compareToField;
        
        private bool ignoreCaseField;
        
        private bool ignoreCaseFieldSpecified;
        
        private string layoutField;

        [System.Xml.Serialization.XmlElementAttribute("action", typeof(FilterResult))]
        [System.Xml.Serialization.XmlElementAttribute("compareTo", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ignoreCase", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FilterResult action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool actionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string compareTo {
            get {
                return this.compareToField;
            }
            set {
                this.compareToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ignoreCase {
            get {
                return this.ignoreCaseField;
            }
            set {
                this.ignoreCaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ignoreCaseSpecified {
            get {
                return this.ignoreCaseFieldSpecified;
            }
            set {
                this.ignoreCaseFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string layout {
            get {
                return this.layoutField;
            }
            set {
                this.layoutField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class whenNotContains : Filter {
        
        private object[] itemsField;
        
        private FilterResult actionField;
        
        private bool actionFieldSpecified;
        
        private bool ignoreCaseField;
        
        private bool ignoreCaseFieldSpecified;
        
        private string layoutField;
        
        private string substringField;

        [System.Xml.Serialization.XmlElementAttribute("action", typeof(FilterResult))]
        [System.Xml.Serialization.XmlElementAttribute("ignoreCase", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("substring", typeof(string))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FilterResult action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool actionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ignoreCase {
            get {
                return this.ignoreCaseField;
            }
            set {
                this.ignoreCaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ignoreCaseSpecified {
            get {
                return this.ignoreCaseFieldSpecified;
            }
            set {
                this.ignoreCaseFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string layout {
            get {
                return this.layoutField;
            }
            set {
                this.layoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string substring {
            get {
                return this.substringField;
            }
            set {
                this.substringField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class whenNotEqual : Filter {
        
        private object[] itemsField;
        
        private FilterResult actionField;
        
        private bool actionFieldSpecified;
        
        private string compareToField;
        
        private bool ignoreCaseField;
        
        private bool ignoreCaseFieldSpecified;
        
        private string layoutField;

        [System.Xml.Serialization.XmlElementAttribute("action", typeof(FilterResult))]
        [System.Xml.Serialization.XmlElementAttribute("compareTo", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ignoreCase", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FilterResult action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool actionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string compareTo {
            get {
                return this.compareToField;
            }
            set {
                this.compareToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ignoreCase {
            get {
                return this.ignoreCaseField;
            }
            set {
                this.ignoreCaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ignoreCaseSpecified {
            get {
                return this.ignoreCaseFieldSpecified;
            }
            set {
                this.ignoreCaseFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string layout {
            get {
                return this.layoutField;
            }
            set {
                this.layoutField = value;
            }
        }
    }
}
