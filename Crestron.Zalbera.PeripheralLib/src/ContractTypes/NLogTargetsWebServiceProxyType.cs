namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="NLog.Targets.WebServiceProxyType", Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute("NLog.Targets.WebServiceProxyType", Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=false)]
    public enum NLogTargetsWebServiceProxyType
    {
        
        /// <remarks/>
        DefaultWebProxy,
        
        /// <remarks/>
        AutoProxy,
        
        /// <remarks/>
        NoProxy,
        
        /// <remarks/>
        ProxyAddress,
    }
}
