namespace MiVBCommon.ConfigData.MiXML {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    public enum boolType {
        
        No,
        
        Yes,
    }
}
