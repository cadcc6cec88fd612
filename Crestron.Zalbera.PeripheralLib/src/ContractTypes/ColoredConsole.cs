using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [Serializable]
    [GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [XmlRoot(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class ColoredConsole : Target
    {
        private object[] itemsField;
        private ItemsChoiceType10[] itemsElementNameField;
        private string nameField;
        private string layoutField;
        private string headerField;
        private string footerField;
        private bool detectConsoleAvailableField;
        private bool detectConsoleAvailableFieldSpecified;
        private bool enableAnsiOutputField;
        private bool enableAnsiOutputFieldSpecified;
        private string encodingField;
        private bool errorStreamField;
        private bool errorStreamFieldSpecified;
        private bool autoFlushField;
        private bool autoFlushFieldSpecified;
        private bool detectOutputRedirectedField;
        private bool detectOutputRedirectedFieldSpecified;
        private bool useDefaultRowHighlightingRulesField;
        private bool useDefaultRowHighlightingRulesFieldSpecified;
        private bool optimizeBufferReuseField;
        private bool optimizeBufferReuseFieldSpecified;

        [XmlElement("autoFlush", typeof(bool))]
        [XmlElement("detectConsoleAvailable", typeof(bool))]
        [XmlElement("detectOutputRedirected", typeof(bool))]
        [XmlElement("enableAnsiOutput", typeof(bool))]
        [XmlElement("encoding", typeof(string))]
        [XmlElement("errorStream", typeof(bool))]
        [XmlElement("footer", typeof(Layout))]
        [XmlElement("header", typeof(Layout))]
        [XmlElement("highlight-row", typeof(NLogTargetsConsoleRowHighlightingRule))]
        [XmlElement("highlight-word", typeof(NLogTargetsConsoleWordHighlightingRule))]
        [XmlElement("layout", typeof(Layout))]
        [XmlElement("name", typeof(string))]
        [XmlElement("optimizeBufferReuse", typeof(bool))]
        [XmlElement("useDefaultRowHighlightingRules", typeof(bool))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        [XmlElement("ItemsElementName")]
        [XmlIgnore()]
        public ItemsChoiceType10[] ItemsElementName
        {
            get
            {
                return this.itemsElementNameField;
            }
            set
            {
                this.itemsElementNameField = value;
            }
        }

        [XmlAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlAttribute()]
        public string layout
        {
            get
            {
                return this.layoutField;
            }
            set
            {
                this.layoutField = value;
            }
        }

        [XmlAttribute()]
        public string header
        {
            get
            {
                return this.headerField;
            }
            set
            {
                this.headerField = value;
            }
        }

        [XmlAttribute()]
        public string footer
        {
            get
            {
                return this.footerField;
            }
            set
            {
                this.footerField = value;
            }
        }

        [XmlAttribute()]
        public bool detectConsoleAvailable
        {
            get
            {
                return this.detectConsoleAvailableField;
            }
            set
            {
                this.detectConsoleAvailableField = value;
            }
        }

        [XmlIgnore()]
        public bool detectConsoleAvailableSpecified
        {
            get
            {
                return this.detectConsoleAvailableFieldSpecified;
            }
            set
            {
                this.detectConsoleAvailableFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool enableAnsiOutput
        {
            get
            {
                return this.enableAnsiOutputField;
            }
            set
            {
                this.enableAnsiOutputField = value;
            }
        }

        [XmlIgnore()]
        public bool enableAnsiOutputSpecified
        {
            get
            {
                return this.enableAnsiOutputFieldSpecified;
            }
            set
            {
                this.enableAnsiOutputFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string encoding
        {
            get
            {
                return this.encodingField;
            }
            set
            {
                this.encodingField = value;
            }
        }

        [XmlAttribute()]
        public bool errorStream
        {
            get
            {
                return this.errorStreamField;
            }
            set
            {
                this.errorStreamField = value;
            }
        }

        [XmlIgnore()]
        public bool errorStreamSpecified
        {
            get
            {
                return this.errorStreamFieldSpecified;
            }
            set
            {
                this.errorStreamFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool autoFlush
        {
            get
            {
                return this.autoFlushField;
            }
            set
            {
                this.autoFlushField = value;
            }
        }

        [XmlIgnore()]
        public bool autoFlushSpecified
        {
            get
            {
                return this.autoFlushFieldSpecified;
            }
            set
            {
                this.autoFlushFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool detectOutputRedirected
        {
            get
            {
                return this.detectOutputRedirectedField;
            }
            set
            {
                this.detectOutputRedirectedField = value;
            }
        }

        [XmlIgnore()]
        public bool detectOutputRedirectedSpecified
        {
            get
            {
                return this.detectOutputRedirectedFieldSpecified;
            }
            set
            {
                this.detectOutputRedirectedFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool useDefaultRowHighlightingRules
        {
            get
            {
                return this.useDefaultRowHighlightingRulesField;
            }
            set
            {
                this.useDefaultRowHighlightingRulesField = value;
            }
        }

        [XmlIgnore()]
        public bool useDefaultRowHighlightingRulesSpecified
        {
            get
            {
                return this.useDefaultRowHighlightingRulesFieldSpecified;
            }
            set
            {
                this.useDefaultRowHighlightingRulesFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool optimizeBufferReuse
        {
            get
            {
                return this.optimizeBufferReuseField;
            }
            set
            {
                this.optimizeBufferReuseField = value;
            }
        }

        [XmlIgnore()]
        public bool optimizeBufferReuseSpecified
        {
            get
            {
                return this.optimizeBufferReuseFieldSpecified;
            }
            set
            {
                this.optimizeBufferReuseFieldSpecified = value;
            }
        }
    }

    [Serializable]
    [GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", TypeName = "NLog.Targets.ConsoleRowHighlightingRule")]
    [XmlRoot("NLog.Targets.ConsoleRowHighlightingRule", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class NLogTargetsConsoleRowHighlightingRule
    {
        private object[] itemsField;
        private ItemsChoiceType8[] itemsElementNameField;
        private string conditionField;
        private NLogTargetsConsoleOutputColor backgroundColorField;
        private bool backgroundColorFieldSpecified;
        private NLogTargetsConsoleOutputColor foregroundColorField;
        private bool foregroundColorFieldSpecified;

        [XmlElement("backgroundColor", typeof(NLogTargetsConsoleOutputColor))]
        [XmlElement("condition", typeof(string))]
        [XmlElement("foregroundColor", typeof(NLogTargetsConsoleOutputColor))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        [XmlElement("ItemsElementName")]
        [XmlIgnore()]
        public ItemsChoiceType8[] ItemsElementName
        {
            get
            {
                return this.itemsElementNameField;
            }
            set
            {
                this.itemsElementNameField = value;
            }
        }

        [XmlAttribute()]
        public string condition
        {
            get
            {
                return this.conditionField;
            }
            set
            {
                this.conditionField = value;
            }
        }

        [XmlAttribute()]
        public NLogTargetsConsoleOutputColor backgroundColor
        {
            get
            {
                return this.backgroundColorField;
            }
            set
            {
                this.backgroundColorField = value;
            }
        }

        [XmlIgnore()]
        public bool backgroundColorSpecified
        {
            get
            {
                return this.backgroundColorFieldSpecified;
            }
            set
            {
                this.backgroundColorFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public NLogTargetsConsoleOutputColor foregroundColor
        {
            get
            {
                return this.foregroundColorField;
            }
            set
            {
                this.foregroundColorField = value;
            }
        }

        [XmlIgnore()]
        public bool foregroundColorSpecified
        {
            get
            {
                return this.foregroundColorFieldSpecified;
            }
            set
            {
                this.foregroundColorFieldSpecified = value;
            }
        }
    }

    [Serializable]
    [GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", TypeName = "NLog.Targets.ConsoleWordHighlightingRule")]
    [XmlRoot("NLog.Targets.ConsoleWordHighlightingRule", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class NLogTargetsConsoleWordHighlightingRule
    {
        private object[] itemsField;
        private ItemsChoiceType9[] itemsElementNameField;
        private bool compileRegexField;
        private bool compileRegexFieldSpecified;
        private string conditionField;
        private bool ignoreCaseField;
        private bool ignoreCaseFieldSpecified;
        private string regexField;
        private string textField;
        private bool wholeWordsField;
        private bool wholeWordsFieldSpecified;
        private NLogTargetsConsoleOutputColor backgroundColorField;
        private bool backgroundColorFieldSpecified;
        private NLogTargetsConsoleOutputColor foregroundColorField;
        private bool foregroundColorFieldSpecified;

        [XmlElement("backgroundColor", typeof(NLogTargetsConsoleOutputColor))]
        [XmlElement("compileRegex", typeof(bool))]
        [XmlElement("condition", typeof(string))]
        [XmlElement("foregroundColor", typeof(NLogTargetsConsoleOutputColor))]
        [XmlElement("ignoreCase", typeof(bool))]
        [XmlElement("regex", typeof(string))]
        [XmlElement("text", typeof(string))]
        [XmlElement("wholeWords", typeof(bool))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        [XmlElement("ItemsElementName")]
        [XmlIgnore()]
        public ItemsChoiceType9[] ItemsElementName
        {
            get
            {
                return this.itemsElementNameField;
            }
            set
            {
                this.itemsElementNameField = value;
            }
        }

        [XmlAttribute()]
        public bool compileRegex
        {
            get
            {
                return this.compileRegexField;
            }
            set
            {
                this.compileRegexField = value;
            }
        }

        [XmlIgnore()]
        public bool compileRegexSpecified
        {
            get
            {
                return this.compileRegexFieldSpecified;
            }
            set
            {
                this.compileRegexFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string condition
        {
            get
            {
                return this.conditionField;
            }
            set
            {
                this.conditionField = value;
            }
        }

        [XmlAttribute()]
        public bool ignoreCase
        {
            get
            {
                return this.ignoreCaseField;
            }
            set
            {
                this.ignoreCaseField = value;
            }
        }

        [XmlIgnore()]
        public bool ignoreCaseSpecified
        {
            get
            {
                return this.ignoreCaseFieldSpecified;
            }
            set
            {
                this.ignoreCaseFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string regex
        {
            get
            {
                return this.regexField;
            }
            set
            {
                this.regexField = value;
            }
        }

        [XmlAttribute()]
        public string text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }

        [XmlAttribute()]
        public bool wholeWords
        {
            get
            {
                return this.wholeWordsField;
            }
            set
            {
                this.wholeWordsField = value;
            }
        }

        [XmlIgnore()]
        public bool wholeWordsSpecified
        {
            get
            {
                return this.wholeWordsFieldSpecified;
            }
            set
            {
                this.wholeWordsFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public NLogTargetsConsoleOutputColor backgroundColor
        {
            get
            {
                return this.backgroundColorField;
            }
            set
            {
                this.backgroundColorField = value;
            }
        }

        [XmlIgnore()]
        public bool backgroundColorSpecified
        {
            get
            {
                return this.backgroundColorFieldSpecified;
            }
            set
            {
                this.backgroundColorFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public NLogTargetsConsoleOutputColor foregroundColor
        {
            get
            {
                return this.foregroundColorField;
            }
            set
            {
                this.foregroundColorField = value;
            }
        }

        [XmlIgnore()]
        public bool foregroundColorSpecified
        {
            get
            {
                return this.foregroundColorFieldSpecified;
            }
            set
            {
                this.foregroundColorFieldSpecified = value;
            }
        }
    }
}
