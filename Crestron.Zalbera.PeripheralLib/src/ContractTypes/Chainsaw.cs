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
    public class Chainsaw : Target
    {
        private object[] itemsField;
        private ItemsChoiceType7[] itemsElementNameField;
        private string nameField;
        private string encodingField;
        private string layoutField;
        private LineEndingMode lineEndingField;
        private bool lineEndingFieldSpecified;
        private string maxMessageSizeField;
        private bool newLineField;
        private bool newLineFieldSpecified;
        private SystemSecurityAuthenticationSslProtocols sslProtocolsField;
        private bool sslProtocolsFieldSpecified;
        private string addressField;
        private string connectionCacheSizeField;
        private string keepAliveTimeSecondsField;
        private string maxQueueSizeField;
        private string maxConnectionsField;
        private NLogTargetsNetworkTargetConnectionsOverflowAction onConnectionOverflowField;
        private bool onConnectionOverflowFieldSpecified;
        private NLogTargetsNetworkTargetOverflowAction onOverflowField;
        private bool onOverflowFieldSpecified;
        private bool keepConnectionField;
        private bool keepConnectionFieldSpecified;
        private string ndlcItemSeparatorField;
        private bool includeSourceInfoField;
        private bool includeSourceInfoFieldSpecified;
        private string loggerNameField;
        private bool includeNLogDataField;
        private bool includeNLogDataFieldSpecified;
        private bool includeNdlcField;
        private bool includeNdlcFieldSpecified;
        private bool includeNdcField;
        private bool includeNdcFieldSpecified;
        private bool includeMdlcField;
        private bool includeMdlcFieldSpecified;
        private bool includeMdcField;
        private bool includeMdcFieldSpecified;
        private bool includeCallSiteField;
        private bool includeCallSiteFieldSpecified;
        private bool includeAllPropertiesField;
        private bool includeAllPropertiesFieldSpecified;
        private string appInfoField;
        private string ndcItemSeparatorField;
        private bool optimizeBufferReuseField;
        private bool optimizeBufferReuseFieldSpecified;

        [XmlElement("address", typeof(Layout))]
        [XmlElement("appInfo", typeof(string))]
        [XmlElement("connectionCacheSize", typeof(string), DataType = "integer")]
        [XmlElement("encoding", typeof(string))]
        [XmlElement("includeAllProperties", typeof(bool))]
        [XmlElement("includeCallSite", typeof(bool))]
        [XmlElement("includeMdc", typeof(bool))]
        [XmlElement("includeMdlc", typeof(bool))]
        [XmlElement("includeNLogData", typeof(bool))]
        [XmlElement("includeNdc", typeof(bool))]
        [XmlElement("includeNdlc", typeof(bool))]
        [XmlElement("includeSourceInfo", typeof(bool))]
        [XmlElement("keepAliveTimeSeconds", typeof(string), DataType = "integer")]
        [XmlElement("keepConnection", typeof(bool))]
        [XmlElement("layout", typeof(Layout))]
        [XmlElement("lineEnding", typeof(LineEndingMode))]
        [XmlElement("loggerName", typeof(Layout))]
        [XmlElement("maxConnections", typeof(string), DataType = "integer")]
        [XmlElement("maxMessageSize", typeof(string), DataType = "integer")]
        [XmlElement("maxQueueSize", typeof(string), DataType = "integer")]
        [XmlElement("name", typeof(string))]
        [XmlElement("ndcItemSeparator", typeof(string))]
        [XmlElement("ndlcItemSeparator", typeof(string))]
        [XmlElement("newLine", typeof(bool))]
        [XmlElement("onConnectionOverflow", typeof(NLogTargetsNetworkTargetConnectionsOverflowAction))]
        [XmlElement("onOverflow", typeof(NLogTargetsNetworkTargetOverflowAction))]
        [XmlElement("optimizeBufferReuse", typeof(bool))]
        [XmlElement("parameter", typeof(NLogTargetsNLogViewerParameterInfo))]
        [XmlElement("sslProtocols", typeof(SystemSecurityAuthenticationSslProtocols))]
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
        public ItemsChoiceType7[] ItemsElementName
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
        public LineEndingMode lineEnding
        {
            get
            {
                return this.lineEndingField;
            }
            set
            {
                this.lineEndingField = value;
            }
        }

        [XmlIgnore()]
        public bool lineEndingSpecified
        {
            get
            {
                return this.lineEndingFieldSpecified;
            }
            set
            {
                this.lineEndingFieldSpecified = value;
            }
        }

        [XmlAttribute(DataType = "integer")]
        public string maxMessageSize
        {
            get
            {
                return this.maxMessageSizeField;
            }
            set
            {
                this.maxMessageSizeField = value;
            }
        }

        [XmlAttribute()]
        public bool newLine
        {
            get
            {
                return this.newLineField;
            }
            set
            {
                this.newLineField = value;
            }
        }

        [XmlIgnore()]
        public bool newLineSpecified
        {
            get
            {
                return this.newLineFieldSpecified;
            }
            set
            {
                this.newLineFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public SystemSecurityAuthenticationSslProtocols sslProtocols
        {
            get
            {
                return this.sslProtocolsField;
            }
            set
            {
                this.sslProtocolsField = value;
            }
        }

        [XmlIgnore()]
        public bool sslProtocolsSpecified
        {
            get
            {
                return this.sslProtocolsFieldSpecified;
            }
            set
            {
                this.sslProtocolsFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string address
        {
            get
            {
                return this.addressField;
            }
            set
            {
                this.addressField = value;
            }
        }

        [XmlAttribute(DataType = "integer")]
        public string connectionCacheSize
        {
            get
            {
                return this.connectionCacheSizeField;
            }
            set
            {
                this.connectionCacheSizeField = value;
            }
        }

        [XmlAttribute(DataType = "integer")]
        public string keepAliveTimeSeconds
        {
            get
            {
                return this.keepAliveTimeSecondsField;
            }
            set
            {
                this.keepAliveTimeSecondsField = value;
            }
        }

        [XmlAttribute(DataType = "integer")]
        public string maxQueueSize
        {
            get
            {
                return this.maxQueueSizeField;
            }
            set
            {
                this.maxQueueSizeField = value;
            }
        }

        [XmlAttribute(DataType = "integer")]
        public string maxConnections
        {
            get
            {
                return this.maxConnectionsField;
            }
            set
            {
                this.maxConnectionsField = value;
            }
        }

        [XmlAttribute()]
        public NLogTargetsNetworkTargetConnectionsOverflowAction onConnectionOverflow
        {
            get
            {
                return this.onConnectionOverflowField;
            }
            set
            {
                this.onConnectionOverflowField = value;
            }
        }

        [XmlIgnore()]
        public bool onConnectionOverflowSpecified
        {
            get
            {
                return this.onConnectionOverflowFieldSpecified;
            }
            set
            {
                this.onConnectionOverflowFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public NLogTargetsNetworkTargetOverflowAction onOverflow
        {
            get
            {
                return this.onOverflowField;
            }
            set
            {
                this.onOverflowField = value;
            }
        }

        [XmlIgnore()]
        public bool onOverflowSpecified
        {
            get
            {
                return this.onOverflowFieldSpecified;
            }
            set
            {
                this.onOverflowFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool keepConnection
        {
            get
            {
                return this.keepConnectionField;
            }
            set
            {
                this.keepConnectionField = value;
            }
        }

        [XmlIgnore()]
        public bool keepConnectionSpecified
        {
            get
            {
                return this.keepConnectionFieldSpecified;
            }
            set
            {
                this.keepConnectionFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string ndlcItemSeparator
        {
            get
            {
                return this.ndlcItemSeparatorField;
            }
            set
            {
                this.ndlcItemSeparatorField = value;
            }
        }

        [XmlAttribute()]
        public bool includeSourceInfo
        {
            get
            {
                return this.includeSourceInfoField;
            }
            set
            {
                this.includeSourceInfoField = value;
            }
        }

        [XmlIgnore()]
        public bool includeSourceInfoSpecified
        {
            get
            {
                return this.includeSourceInfoFieldSpecified;
            }
            set
            {
                this.includeSourceInfoFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string loggerName
        {
            get
            {
                return this.loggerNameField;
            }
            set
            {
                this.loggerNameField = value;
            }
        }

        [XmlAttribute()]
        public bool includeNLogData
        {
            get
            {
                return this.includeNLogDataField;
            }
            set
            {
                this.includeNLogDataField = value;
            }
        }

        [XmlIgnore()]
        public bool includeNLogDataSpecified
        {
            get
            {
                return this.includeNLogDataFieldSpecified;
            }
            set
            {
                this.includeNLogDataFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool includeNdlc
        {
            get
            {
                return this.includeNdlcField;
            }
            set
            {
                this.includeNdlcField = value;
            }
        }

        [XmlIgnore()]
        public bool includeNdlcSpecified
        {
            get
            {
                return this.includeNdlcFieldSpecified;
            }
            set
            {
                this.includeNdlcFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool includeNdc
        {
            get
            {
                return this.includeNdcField;
            }
            set
            {
                this.includeNdcField = value;
            }
        }

        [XmlIgnore()]
        public bool includeNdcSpecified
        {
            get
            {
                return this.includeNdcFieldSpecified;
            }
            set
            {
                this.includeNdcFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool includeMdlc
        {
            get
            {
                return this.includeMdlcField;
            }
            set
            {
                this.includeMdlcField = value;
            }
        }

        [XmlIgnore()]
        public bool includeMdlcSpecified
        {
            get
            {
                return this.includeMdlcFieldSpecified;
            }
            set
            {
                this.includeMdlcFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool includeMdc
        {
            get
            {
                return this.includeMdcField;
            }
            set
            {
                this.includeMdcField = value;
            }
        }

        [XmlIgnore()]
        public bool includeMdcSpecified
        {
            get
            {
                return this.includeMdcFieldSpecified;
            }
            set
            {
                this.includeMdcFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool includeCallSite
        {
            get
            {
                return this.includeCallSiteField;
            }
            set
            {
                this.includeCallSiteField = value;
            }
        }

        [XmlIgnore()]
        public bool includeCallSiteSpecified
        {
            get
            {
                return this.includeCallSiteFieldSpecified;
            }
            set
            {
                this.includeCallSiteFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public bool includeAllProperties
        {
            get
            {
                return this.includeAllPropertiesField;
            }
            set
            {
                this.includeAllPropertiesField = value;
            }
        }

        [XmlIgnore()]
        public bool includeAllPropertiesSpecified
        {
            get
            {
                return this.includeAllPropertiesFieldSpecified;
            }
            set
            {
                this.includeAllPropertiesFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string appInfo
        {
            get
            {
                return this.appInfoField;
            }
            set
            {
                this.appInfoField = value;
            }
        }

        [XmlAttribute()]
        public string ndcItemSeparator
        {
            get
            {
                return this.ndcItemSeparatorField;
            }
            set
            {
                this.ndcItemSeparatorField = value;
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
    [XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", TypeName = "NLog.Targets.NLogViewerParameterInfo")]
    [XmlRoot("NLog.Targets.NLogViewerParameterInfo", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class NLogTargetsNLogViewerParameterInfo
    {
        private object[] itemsField;
        private string layoutField;
        private string nameField;
        private bool includeEmptyValueField;
        private bool includeEmptyValueFieldSpecified;

        [XmlElement("includeEmptyValue", typeof(bool))]
        [XmlElement("layout", typeof(Layout))]
        [XmlElement("name", typeof(string))]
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
        public bool includeEmptyValue
        {
            get
            {
                return this.includeEmptyValueField;
            }
            set
            {
                this.includeEmptyValueField = value;
            }
        }

        [XmlIgnore()]
        public bool includeEmptyValueSpecified
        {
            get
            {
                return this.includeEmptyValueFieldSpecified;
            }
            set
            {
                this.includeEmptyValueFieldSpecified = value;
            }
        }
    }
}
