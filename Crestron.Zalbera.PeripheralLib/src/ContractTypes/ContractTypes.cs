namespace Crestron.Zalbera.PeripheralLib.ContractTypes {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public partial class CsvLayout : Layout {
        private object[] items1Field;
        
        private Items1ChoiceType4[] items1ElementNameField;
        
        private string footerField;
        
        private string headerField;
        
        private string layoutField;
        
        private string customColumnDelimiterField;
        
        private NLogLayoutsCsvColumnDelimiterMode delimiterField;
        
        private bool delimiterFieldSpecified;
        
        private string quoteCharField;
        
        private NLogLayoutsCsvQuotingMode quotingField;
        
        private bool quotingFieldSpecified;
        
        private bool withHeaderField;
        
        private bool withHeaderFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("column", typeof(NLogLayoutsCsvColumn))]
        [System.Xml.Serialization.XmlElementAttribute("customColumnDelimiter", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("delimiter", typeof(NLogLayoutsCsvColumnDelimiterMode))]
        [System.Xml.Serialization.XmlElementAttribute("footer", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("header", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("quoteChar", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("quoting", typeof(NLogLayoutsCsvQuotingMode))]
        [System.Xml.Serialization.XmlElementAttribute("withHeader", typeof(bool))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("Items1ElementName")]
        public object[] Items1 {
            get {
                return this.items1Field;
            }
            set {
                this.items1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Items1ElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Items1ChoiceType4[] Items1ElementName {
            get {
                return this.items1ElementNameField;
            }
            set {
                this.items1ElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string footer {
            get {
                return this.footerField;
            }
            set {
                this.footerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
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
        public string customColumnDelimiter {
            get {
                return this.customColumnDelimiterField;
            }
            set {
                this.customColumnDelimiterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLayoutsCsvColumnDelimiterMode delimiter {
            get {
                return this.delimiterField;
            }
            set {
                this.delimiterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool delimiterSpecified {
            get {
                return this.delimiterFieldSpecified;
            }
            set {
                this.delimiterFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string quoteChar {
            get {
                return this.quoteCharField;
            }
            set {
                this.quoteCharField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLayoutsCsvQuotingMode quoting {
            get {
                return this.quotingField;
            }
            set {
                this.quotingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool quotingSpecified {
            get {
                return this.quotingFieldSpecified;
            }
            set {
                this.quotingFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool withHeader {
            get {
                return this.withHeaderField;
            }
            set {
                this.withHeaderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool withHeaderSpecified {
            get {
                return this.withHeaderFieldSpecified;
            }
            set {
                this.withHeaderFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NLog.Layouts.CsvColumn", Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute("NLog.Layouts.CsvColumn", Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public partial class NLogLayoutsCsvColumn {
        private object[] itemsField;
        
        private string layoutField;
        
        private string nameField;
        
        private NLogLayoutsCsvQuotingMode quotingField;
        
        private bool quotingFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("name", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("quoting", typeof(NLogLayoutsCsvQuotingMode))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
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
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogLayoutsCsvQuotingMode quoting {
            get {
                return this.quotingField;
            }
            set {
                this.quotingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool quotingSpecified {
            get {
                return this.quotingFieldSpecified;
            }
            set {
                this.quotingFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public partial class JsonLayout : Layout {
        private object[] items1Field;
        
        private Items1ChoiceType5[] items1ElementNameField;
        
        private bool escapeForwardSlashField;
        
        private bool escapeForwardSlashFieldSpecified;
        
        private bool renderEmptyObjectField;
        
        private bool renderEmptyObjectFieldSpecified;
        
        private bool suppressSpacesField;
        
        private bool suppressSpacesFieldSpecified;
        
        private bool excludeEmptyPropertiesField;
        
        private bool excludeEmptyPropertiesFieldSpecified;
        
        private string excludePropertiesField;
        
        private bool includeAllPropertiesField;
        
        private bool includeAllPropertiesFieldSpecified;
        
        private bool includeGdcField;
        
        private bool includeGdcFieldSpecified;
        
        private bool includeMdcField;
        
        private bool includeMdcFieldSpecified;
        
        private bool includeMdlcField;
        
        private bool includeMdlcFieldSpecified;
        
        private string maxRecursionLimitField;
        
        [System.Xml.Serialization.XmlElementAttribute("attribute", typeof(NLogLayoutsJsonAttribute))]
        [System.Xml.Serialization.XmlElementAttribute("escapeForwardSlash", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("excludeEmptyProperties", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("excludeProperties", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("includeAllProperties", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeGdc", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeMdc", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeMdlc", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("maxRecursionLimit", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("renderEmptyObject", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("suppressSpaces", typeof(bool))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("Items1ElementName")]
        public object[] Items1 {
            get {
                return this.items1Field;
            }
            set {
                this.items1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Items1ElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Items1ChoiceType5[] Items1ElementName {
            get {
                return this.items1ElementNameField;
            }
            set {
                this.items1ElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool escapeForwardSlash {
            get {
                return this.escapeForwardSlashField;
            }
            set {
                this.escapeForwardSlashField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool escapeForwardSlashSpecified {
            get {
                return this.escapeForwardSlashFieldSpecified;
            }
            set {
                this.escapeForwardSlashFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool renderEmptyObject {
            get {
                return this.renderEmptyObjectField;
            }
            set {
                this.renderEmptyObjectField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool renderEmptyObjectSpecified {
            get {
                return this.renderEmptyObjectFieldSpecified;
            }
            set {
                this.renderEmptyObjectFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool suppressSpaces {
            get {
                return this.suppressSpacesField;
            }
            set {
                this.suppressSpacesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressSpacesSpecified {
            get {
                return this.suppressSpacesFieldSpecified;
            }
            set {
                this.suppressSpacesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool excludeEmptyProperties {
            get {
                return this.excludeEmptyPropertiesField;
            }
            set {
                this.excludeEmptyPropertiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool excludeEmptyPropertiesSpecified {
            get {
                return this.excludeEmptyPropertiesFieldSpecified;
            }
            set {
                this.excludeEmptyPropertiesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string excludeProperties {
            get {
                return this.excludePropertiesField;
            }
            set {
                this.excludePropertiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeAllProperties {
            get {
                return this.includeAllPropertiesField;
            }
            set {
                this.includeAllPropertiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeAllPropertiesSpecified {
            get {
                return this.includeAllPropertiesFieldSpecified;
            }
            set {
                this.includeAllPropertiesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeGdc {
            get {
                return this.includeGdcField;
            }
            set {
                this.includeGdcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeGdcSpecified {
            get {
                return this.includeGdcFieldSpecified;
            }
            set {
                this.includeGdcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeMdc {
            get {
                return this.includeMdcField;
            }
            set {
                this.includeMdcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeMdcSpecified {
            get {
                return this.includeMdcFieldSpecified;
            }
            set {
                this.includeMdcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeMdlc {
            get {
                return this.includeMdlcField;
            }
            set {
                this.includeMdlcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeMdlcSpecified {
            get {
                return this.includeMdlcFieldSpecified;
            }
            set {
                this.includeMdlcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxRecursionLimit {
            get {
                return this.maxRecursionLimitField;
            }
            set {
                this.maxRecursionLimitField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NLog.Layouts.JsonAttribute", Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute("NLog.Layouts.JsonAttribute", Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public partial class NLogLayoutsJsonAttribute {
        private object[] itemsField;
        
        private ItemsChoiceType2[] itemsElementNameField;
        
        private string layoutField;
        
        private string nameField;
        
        private bool encodeField;
        
        private bool encodeFieldSpecified;
        
        private bool escapeForwardSlashField;
        
        private bool escapeForwardSlashFieldSpecified;
        
        private bool escapeUnicodeField;
        
        private bool escapeUnicodeFieldSpecified;
        
        private bool includeEmptyValueField;
        
        private bool includeEmptyValueFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("encode", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("escapeForwardSlash", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("escapeUnicode", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeEmptyValue", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("name", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType2[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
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
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool encode {
            get {
                return this.encodeField;
            }
            set {
                this.encodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool encodeSpecified {
            get {
                return this.encodeFieldSpecified;
            }
            set {
                this.encodeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool escapeForwardSlash {
            get {
                return this.escapeForwardSlashField;
            }
            set {
                this.escapeForwardSlashField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool escapeForwardSlashSpecified {
            get {
                return this.escapeForwardSlashFieldSpecified;
            }
            set {
                this.escapeForwardSlashFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool escapeUnicode {
            get {
                return this.escapeUnicodeField;
            }
            set {
                this.escapeUnicodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool escapeUnicodeSpecified {
            get {
                return this.escapeUnicodeFieldSpecified;
            }
            set {
                this.escapeUnicodeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeEmptyValue {
            get {
                return this.includeEmptyValueField;
            }
            set {
                this.includeEmptyValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeEmptyValueSpecified {
            get {
                return this.includeEmptyValueFieldSpecified;
            }
            set {
                this.includeEmptyValueFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public partial class LayoutWithHeaderAndFooter : Layout {
        private Layout[] items1Field;
        
        private Items1ChoiceType6[] items1ElementNameField;
        
        private string footerField;
        
        private string headerField;
        
        private string layoutField;
        
        [System.Xml.Serialization.XmlElementAttribute("footer", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("header", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("Items1ElementName")]
        public Layout[] Items1 {
            get {
                return this.items1Field;
            }
            set {
                this.items1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Items1ElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Items1ChoiceType6[] Items1ElementName {
            get {
                return this.items1ElementNameField;
            }
            set {
                this.items1ElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string footer {
            get {
                return this.footerField;
            }
            set {
                this.footerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public partial class Log4JXmlEventLayout : Layout {
        private object[] items1Field;
        
        private Items1ChoiceType7[] items1ElementNameField;
        
        private bool includeAllPropertiesField;
        
        private bool includeAllPropertiesFieldSpecified;
        
        private bool includeCallSiteField;
        
        private bool includeCallSiteFieldSpecified;
        
        private bool includeMdcField;
        
        private bool includeMdcFieldSpecified;
        
        private bool includeMdlcField;
        
        private bool includeMdlcFieldSpecified;
        
        private bool includeNdcField;
        
        private bool includeNdcFieldSpecified;
        
        private bool includeNdlcField;
        
        private bool includeNdlcFieldSpecified;
        
        private bool includeSourceInfoField;
        
        private bool includeSourceInfoFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("includeAllProperties", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeCallSite", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeMdc", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeMdlc", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeNdc", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeNdlc", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("includeSourceInfo", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("parameter", typeof(NLogTargetsNLogViewerParameterInfo))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("Items1ElementName")]
        public object[] Items1 {
            get {
                return this.items1Field;
            }
            set {
                this.items1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Items1ElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Items1ChoiceType7[] Items1ElementName {
            get {
                return this.items1ElementNameField;
            }
            set {
                this.items1ElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeAllProperties {
            get {
                return this.includeAllPropertiesField;
            }
            set {
                this.includeAllPropertiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeAllPropertiesSpecified {
            get {
                return this.includeAllPropertiesFieldSpecified;
            }
            set {
                this.includeAllPropertiesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeCallSite {
            get {
                return this.includeCallSiteField;
            }
            set {
                this.includeCallSiteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeCallSiteSpecified {
            get {
                return this.includeCallSiteFieldSpecified;
            }
            set {
                this.includeCallSiteFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeMdc {
            get {
                return this.includeMdcField;
            }
            set {
                this.includeMdcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeMdcSpecified {
            get {
                return this.includeMdcFieldSpecified;
            }
            set {
                this.includeMdcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeMdlc {
            get {
                return this.includeMdlcField;
            }
            set {
                this.includeMdlcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeMdlcSpecified {
            get {
                return this.includeMdlcFieldSpecified;
            }
            set {
                this.includeMdlcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeNdc {
            get {
                return this.includeNdcField;
            }
            set {
                this.includeNdcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeNdcSpecified {
            get {
                return this.includeNdcFieldSpecified;
            }
            set {
                this.includeNdcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeNdlc {
            get {
                return this.includeNdlcField;
            }
            set {
                this.includeNdlcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeNdlcSpecified {
            get {
                return this.includeNdlcFieldSpecified;
            }
            set {
                this.includeNdlcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool includeSourceInfo {
            get {
                return this.includeSourceInfoField;
            }
            set {
                this.includeSourceInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeSourceInfoSpecified {
            get {
                return this.includeSourceInfoFieldSpecified;
            }
            set {
                this.includeSourceInfoFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public partial class SimpleLayout : Layout {
        private string[] items1Field;
        
        private string textField;
        
        [System.Xml.Serialization.XmlElementAttribute("text")]
        public string[] Items1 {
            get {
                return this.items1Field;
            }
            set {
                this.items1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }
}
