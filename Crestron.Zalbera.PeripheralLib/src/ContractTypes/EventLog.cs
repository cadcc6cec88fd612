namespace Crestron.Zalbera.PeripheralLib.ContractTypes {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public class EventLog : Target {
        
        private object[] itemsField;

        private ItemsChoiceType17[] itemsElementNameField;

        private string nameField;

        private string layoutField;

        private string categoryField;

        private string entryTypeField;

        private string eventIdField;

        private string logField;

        private string machineNameField;

        private long maxKilobytesField;

        private bool maxKilobytesFieldSpecified;

        private string maxMessageLengthField;

        private string sourceField;

        private NLogTargetsEventLogTargetOverflowAction onOverflowField;

        private bool onOverflowFieldSpecified;

        private bool optimizeBufferReuseField;

        private bool optimizeBufferReuseFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("category", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("entryType", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("eventId", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("log", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("machineName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("maxKilobytes", typeof(long))]
        [System.Xml.Serialization.XmlElementAttribute("maxMessageLength", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("name", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("onOverflow", typeof(NLogTargetsEventLogTargetOverflowAction))]
        [System.Xml.Serialization.XmlElementAttribute("optimizeBufferReuse", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("source", typeof(Layout))]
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
        public ItemsChoiceType17[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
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
        public string layout {
            get {
                return this.layoutField;
            }
            set {
                this.layoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entryType {
            get {
                return this.entryTypeField;
            }
            set {
                this.entryTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string eventId {
            get {
                return this.eventIdField;
            }
            set {
                this.eventIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string log {
            get {
                return this.logField;
            }
            set {
                this.logField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string machineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long maxKilobytes {
            get {
                return this.maxKilobytesField;
            }
            set {
                this.maxKilobytesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxKilobytesSpecified {
            get {
                return this.maxKilobytesFieldSpecified;
            }
            set {
                this.maxKilobytesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxMessageLength {
            get {
                return this.maxMessageLengthField;
            }
            set {
                this.maxMessageLengthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogTargetsEventLogTargetOverflowAction onOverflow {
            get {
                return this.onOverflowField;
            }
            set {
                this.onOverflowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool onOverflowSpecified {
            get {
                return this.onOverflowFieldSpecified;
            }
            set {
                this.onOverflowFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool optimizeBufferReuse {
            get {
                return this.optimizeBufferReuseField;
            }
            set {
                this.optimizeBufferReuseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool optimizeBufferReuseSpecified {
            get {
                return this.optimizeBufferReuseFieldSpecified;
            }
            set {
                this.optimizeBufferReuseFieldSpecified = value;
            }
        }
    }
}
