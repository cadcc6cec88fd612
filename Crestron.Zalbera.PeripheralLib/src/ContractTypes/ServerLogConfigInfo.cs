namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using Crestron.Zalbera.PeripheralLib.ContractTypes;

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class Console : Target
    {
        private object[] itemsField;
        private ItemsChoiceType11[] itemsElementNameField;
        private string nameField;
        private string layoutField;
        private string headerField;
        private string footerField;
        private bool autoFlushField;
        private bool autoFlushFieldSpecified;
        private bool detectConsoleAvailableField;
        private bool detectConsoleAvailableFieldSpecified;
        private string encodingField;
        private bool errorField;
        private bool errorFieldSpecified;
        private bool writeBufferField;
        private bool writeBufferFieldSpecified;
        private bool optimizeBufferReuseField;
        private bool optimizeBufferReuseFieldSpecified;

        [System.Xml.Serialization.XmlElement("autoFlush", typeof(bool))]
        [System.Xml.Serialization.XmlElement("detectConsoleAvailable", typeof(bool))]
        [System.Xml.Serialization.XmlElement("encoding", typeof(string))]
        [System.Xml.Serialization.XmlElement("error", typeof(bool))]
        [System.Xml.Serialization.XmlElement("footer", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("header", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("name", typeof(string))]
        [System.Xml.Serialization.XmlElement("optimizeBufferReuse", typeof(bool))]
        [System.Xml.Serialization.XmlElement("writeBuffer", typeof(bool))]
        [System.Xml.Serialization.XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [System.Xml.Serialization.XmlElement("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnore]
        public ItemsChoiceType11[] ItemsElementName
        {
            get { return itemsElementNameField; }
            set { itemsElementNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string layout
        {
            get { return layoutField; }
            set { layoutField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string header
        {
            get { return headerField; }
            set { headerField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string footer
        {
            get { return footerField; }
            set { footerField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool autoFlush
        {
            get { return autoFlushField; }
            set { autoFlushField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool autoFlushSpecified
        {
            get { return autoFlushFieldSpecified; }
            set { autoFlushFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool detectConsoleAvailable
        {
            get { return detectConsoleAvailableField; }
            set { detectConsoleAvailableField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool detectConsoleAvailableSpecified
        {
            get { return detectConsoleAvailableFieldSpecified; }
            set { detectConsoleAvailableFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string encoding
        {
            get { return encodingField; }
            set { encodingField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool error
        {
            get { return errorField; }
            set { errorField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool errorSpecified
        {
            get { return errorFieldSpecified; }
            set { errorFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool writeBuffer
        {
            get { return writeBufferField; }
            set { writeBufferField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool writeBufferSpecified
        {
            get { return writeBufferFieldSpecified; }
            set { writeBufferFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool optimizeBufferReuse
        {
            get { return optimizeBufferReuseField; }
            set { optimizeBufferReuseField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool optimizeBufferReuseSpecified
        {
            get { return optimizeBufferReuseFieldSpecified; }
            set { optimizeBufferReuseFieldSpecified = value; }
        }

        public Console()
        {
        }
    }
}

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class Database : Target
    {
        private object[] itemsField;
        private ItemsChoiceType15[] itemsElementNameField;
        private string nameField;
        private bool useTransactionsField;
        private bool useTransactionsFieldSpecified;
        private bool keepConnectionField;
        private bool keepConnectionFieldSpecified;
        private string dbProviderField;
        private string dbPasswordField;
        private string dbHostField;
        private string dbUserNameField;
        private string connectionStringNameField;
        private string connectionStringField;
        private string dbDatabaseField;
        private string installConnectionStringField;
        private SystemDataIsolationLevel isolationLevelField;
        private bool isolationLevelFieldSpecified;
        private bool optimizeBufferReuseField;
        private bool optimizeBufferReuseFieldSpecified;
        private string commandTextField;
        private SystemDataCommandType commandTypeField;
        private bool commandTypeFieldSpecified;

        [System.Xml.Serialization.XmlElement("commandText", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("commandType", typeof(SystemDataCommandType))]
        [System.Xml.Serialization.XmlElement("commandproperty", typeof(NLogTargetsDatabaseObjectPropertyInfo))]
        [System.Xml.Serialization.XmlElement("connectionString", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("connectionStringName", typeof(string))]
        [System.Xml.Serialization.XmlElement("connectionproperty", typeof(NLogTargetsDatabaseObjectPropertyInfo))]
        [System.Xml.Serialization.XmlElement("dbDatabase", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("dbHost", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("dbPassword", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("dbProvider", typeof(string))]
        [System.Xml.Serialization.XmlElement("dbUserName", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("install-command", typeof(NLogTargetsDatabaseCommandInfo))]
        [System.Xml.Serialization.XmlElement("installConnectionString", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("isolationLevel", typeof(SystemDataIsolationLevel))]
        [System.Xml.Serialization.XmlElement("keepConnection", typeof(bool))]
        [System.Xml.Serialization.XmlElement("name", typeof(string))]
        [System.Xml.Serialization.XmlElement("optimizeBufferReuse", typeof(bool))]
        [System.Xml.Serialization.XmlElement("parameter", typeof(NLogTargetsDatabaseParameterInfo))]
        [System.Xml.Serialization.XmlElement("uninstall-command", typeof(NLogTargetsDatabaseCommandInfo))]
        [System.Xml.Serialization.XmlElement("useTransactions", typeof(bool))]
        [System.Xml.Serialization.XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [System.Xml.Serialization.XmlElement("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnore]
        public ItemsChoiceType15[] ItemsElementName
        {
            get { return itemsElementNameField; }
            set { itemsElementNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool useTransactions
        {
            get { return useTransactionsField; }
            set { useTransactionsField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool useTransactionsSpecified
        {
            get { return useTransactionsFieldSpecified; }
            set { useTransactionsFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool keepConnection
        {
            get { return keepConnectionField; }
            set { keepConnectionField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool keepConnectionSpecified
        {
            get { return keepConnectionFieldSpecified; }
            set { keepConnectionFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string dbProvider
        {
            get { return dbProviderField; }
            set { dbProviderField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string dbPassword
        {
            get { return dbPasswordField; }
            set { dbPasswordField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string dbHost
        {
            get { return dbHostField; }
            set { dbHostField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string dbUserName
        {
            get { return dbUserNameField; }
            set { dbUserNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string connectionStringName
        {
            get { return connectionStringNameField; }
            set { connectionStringNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string connectionString
        {
            get { return connectionStringField; }
            set { connectionStringField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string dbDatabase
        {
            get { return dbDatabaseField; }
            set { dbDatabaseField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string installConnectionString
        {
            get { return installConnectionStringField; }
            set { installConnectionStringField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public SystemDataIsolationLevel isolationLevel
        {
            get { return isolationLevelField; }
            set { isolationLevelField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool isolationLevelSpecified
        {
            get { return isolationLevelFieldSpecified; }
            set { isolationLevelFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool optimizeBufferReuse
        {
            get { return optimizeBufferReuseField; }
            set { optimizeBufferReuseField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool optimizeBufferReuseSpecified
        {
            get { return optimizeBufferReuseFieldSpecified; }
            set { optimizeBufferReuseFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string commandText
        {
            get { return commandTextField; }
            set { commandTextField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public SystemDataCommandType commandType
        {
            get { return commandTypeField; }
            set { commandTypeField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool commandTypeSpecified
        {
            get { return commandTypeFieldSpecified; }
            set { commandTypeFieldSpecified = value; }
        }

        public Database()
        {
        }
    }
}

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(TypeName = "NLog.Targets.DatabaseObjectPropertyInfo", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRoot("NLog.Targets.DatabaseObjectPropertyInfo", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class NLogTargetsDatabaseObjectPropertyInfo
    {
        private object[] itemsField;
        private ItemsChoiceType12[] itemsElementNameField;
        private string formatField;
        private string cultureField;
        private string layoutField;
        private string nameField;
        private string propertyTypeField;

        [System.Xml.Serialization.XmlElement("culture", typeof(string))]
        [System.Xml.Serialization.XmlElement("format", typeof(string))]
        [System.Xml.Serialization.XmlElement("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("name", typeof(string))]
        [System.Xml.Serialization.XmlElement("propertyType", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [System.Xml.Serialization.XmlElement("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnore]
        public ItemsChoiceType12[] ItemsElementName
        {
            get { return itemsElementNameField; }
            set { itemsElementNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string format
        {
            get { return formatField; }
            set { formatField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string culture
        {
            get { return cultureField; }
            set { cultureField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string layout
        {
            get { return layoutField; }
            set { layoutField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string propertyType
        {
            get { return propertyTypeField; }
            set { propertyTypeField = value; }
        }

        public NLogTargetsDatabaseObjectPropertyInfo()
        {
        }
    }
}

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(TypeName = "NLog.Targets.DatabaseCommandInfo", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRoot("NLog.Targets.DatabaseCommandInfo", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class NLogTargetsDatabaseCommandInfo
    {
        private object[] itemsField;
        private ItemsChoiceType14[] itemsElementNameField;
        private SystemDataCommandType commandTypeField;
        private bool commandTypeFieldSpecified;
        private string connectionStringField;
        private bool ignoreFailuresField;
        private bool ignoreFailuresFieldSpecified;
        private string textField;

        [System.Xml.Serialization.XmlElement("commandType", typeof(SystemDataCommandType))]
        [System.Xml.Serialization.XmlElement("connectionString", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("ignoreFailures", typeof(bool))]
        [System.Xml.Serialization.XmlElement("parameter", typeof(NLogTargetsDatabaseParameterInfo))]
        [System.Xml.Serialization.XmlElement("text", typeof(Layout))]
        [System.Xml.Serialization.XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [System.Xml.Serialization.XmlElement("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnore]
        public ItemsChoiceType14[] ItemsElementName
        {
            get { return itemsElementNameField; }
            set { itemsElementNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public SystemDataCommandType commandType
        {
            get { return commandTypeField; }
            set { commandTypeField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool commandTypeSpecified
        {
            get { return commandTypeFieldSpecified; }
            set { commandTypeFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string connectionString
        {
            get { return connectionStringField; }
            set { connectionStringField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool ignoreFailures
        {
            get { return ignoreFailuresField; }
            set { ignoreFailuresField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ignoreFailuresSpecified
        {
            get { return ignoreFailuresFieldSpecified; }
            set { ignoreFailuresFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string text
        {
            get { return textField; }
            set { textField = value; }
        }

        public NLogTargetsDatabaseCommandInfo()
        {
        }
    }
}

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(TypeName = "NLog.Targets.DatabaseParameterInfo", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRoot("NLog.Targets.DatabaseParameterInfo", Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class NLogTargetsDatabaseParameterInfo
    {
        private object[] itemsField;
        private ItemsChoiceType13[] itemsElementNameField;
        private string nameField;
        private string layoutField;
        private string dbTypeField;
        private string sizeField;
        private sbyte precisionField;
        private bool precisionFieldSpecified;
        private sbyte scaleField;
        private bool scaleFieldSpecified;
        private string parameterTypeField;
        private bool allowDbNullField;
        private bool allowDbNullFieldSpecified;
        private string formatField;
        private string cultureField;

        [System.Xml.Serialization.XmlElement("allowDbNull", typeof(bool))]
        [System.Xml.Serialization.XmlElement("culture", typeof(string))]
        [System.Xml.Serialization.XmlElement("dbType", typeof(string))]
        [System.Xml.Serialization.XmlElement("format", typeof(string))]
        [System.Xml.Serialization.XmlElement("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("name", typeof(string))]
        [System.Xml.Serialization.XmlElement("parameterType", typeof(string))]
        [System.Xml.Serialization.XmlElement("precision", typeof(sbyte))]
        [System.Xml.Serialization.XmlElement("scale", typeof(sbyte))]
        [System.Xml.Serialization.XmlElement("size", typeof(string), DataType = "integer")]
        [System.Xml.Serialization.XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [System.Xml.Serialization.XmlElement("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnore]
        public ItemsChoiceType13[] ItemsElementName
        {
            get { return itemsElementNameField; }
            set { itemsElementNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string layout
        {
            get { return layoutField; }
            set { layoutField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string dbType
        {
            get { return dbTypeField; }
            set { dbTypeField = value; }
        }

        [System.Xml.Serialization.XmlAttribute(DataType = "integer")]
        public string size
        {
            get { return sizeField; }
            set { sizeField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public sbyte precision
        {
            get { return precisionField; }
            set { precisionField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool precisionSpecified
        {
            get { return precisionFieldSpecified; }
            set { precisionFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public sbyte scale
        {
            get { return scaleField; }
            set { scaleField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool scaleSpecified
        {
            get { return scaleFieldSpecified; }
            set { scaleFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string parameterType
        {
            get { return parameterTypeField; }
            set { parameterTypeField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool allowDbNull
        {
            get { return allowDbNullField; }
            set { allowDbNullField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool allowDbNullSpecified
        {
            get { return allowDbNullFieldSpecified; }
            set { allowDbNullFieldSpecified = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string format
        {
            get { return formatField; }
            set { formatField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string culture
        {
            get { return cultureField; }
            set { cultureField = value; }
        }

        public NLogTargetsDatabaseParameterInfo()
        {
        }
    }
}

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class Debugger : Target
    {
        private object[] itemsField;
        private ItemsChoiceType16[] itemsElementNameField;
        private string nameField;
        private string layoutField;
        private string headerField;
        private string footerField;
        private bool optimizeBufferReuseField;
        private bool optimizeBufferReuseFieldSpecified;

        [System.Xml.Serialization.XmlElement("footer", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("header", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("name", typeof(string))]
        [System.Xml.Serialization.XmlElement("optimizeBufferReuse", typeof(bool))]
        [System.Xml.Serialization.XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [System.Xml.Serialization.XmlElement("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnore]
        public ItemsChoiceType16[] ItemsElementName
        {
            get { return itemsElementNameField; }
            set { itemsElementNameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string layout
        {
            get { return layoutField; }
            set { layoutField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string header
        {
            get { return headerField; }
            set { headerField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string footer
        {
            get { return footerField; }
            set { footerField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool optimizeBufferReuse
        {
            get { return optimizeBufferReuseField; }
            set { optimizeBufferReuseField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool optimizeBufferReuseSpecified
        {
            get { return optimizeBufferReuseFieldSpecified; }
            set { optimizeBufferReuseFieldSpecified = value; }
        }

        public Debugger()
        {
        }
    }
}

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRoot(Namespace = "http://www.nlog-project.org/schemas/NLog.xsd", IsNullable = true)]
    public class Debug : Target
    {
        private object[] itemsField;
        private string nameField;
        private string layoutField;
        private bool optimizeBufferReuseField;
        private bool optimizeBufferReuseFieldSpecified;

        [System.Xml.Serialization.XmlElement("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElement("name", typeof(string))]
        [System.Xml.Serialization.XmlElement("optimizeBufferReuse", typeof(bool))]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string layout
        {
            get { return layoutField; }
            set { layoutField = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public bool optimizeBufferReuse
        {
            get { return optimizeBufferReuseField; }
            set { optimizeBufferReuseField = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool optimizeBufferReuseSpecified
        {
            get { return optimizeBufferReuseFieldSpecified; }
            set { optimizeBufferReuseFieldSpecified = value; }
        }

        public Debug()
        {
        }
    }
}
