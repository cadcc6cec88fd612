namespace Crestron.Zalbera.PeripheralLib.ContractTypes {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public class FallbackGroup : CompoundTargetBase {
        
        private object[] items1Field;

        private Items1ChoiceType[] items1ElementNameField;

        private string nameField;

        private bool returnToFirstOnSuccessField;

        private bool returnToFirstOnSuccessFieldSpecified;

        private bool optimizeBufferReuseField;

        private bool optimizeBufferReuseFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("name", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("optimizeBufferReuse", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("returnToFirstOnSuccess", typeof(bool))]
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
        public Items1ChoiceType[] Items1ElementName {
            get {
                return this.items1ElementNameField;
            }
            set {
                this.items1ElementNameField = value;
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
        public bool returnToFirstOnSuccess {
            get {
                return this.returnToFirstOnSuccessField;
            }
            set {
                this.returnToFirstOnSuccessField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool returnToFirstOnSuccessSpecified {
            get {
                return this.returnToFirstOnSuccessFieldSpecified;
            }
            set {
                this.returnToFirstOnSuccessFieldSpecified = value;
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
