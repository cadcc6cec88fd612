namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="System.Security.Authentication.SslProtocols", Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute("System.Security.Authentication.SslProtocols", Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=false)]
    public enum SystemSecurityAuthenticationSslProtocols
    {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Ssl2,
        
        /// <remarks/>
        Ssl3,
        
        /// <remarks/>
        Tls,
        
        /// <remarks/>
        Tls11,
        
        /// <remarks/>
        Tls12,
        
        /// <remarks/>
        Tls13,
        
        /// <remarks/>
        Default,
    }
}
