namespace MiVBCommon.ConfigData.MiXML {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    public enum SearchOperator {
        
        [System.Xml.Serialization.SoapEnumAttribute("Equal-To")]
        EqualTo,
        
        [System.Xml.Serialization.SoapEnumAttribute("Not-Equal-To")]
        NotEqualTo,
        
        [System.Xml.Serialization.SoapEnumAttribute("Greater-Than")]
        GreaterThan,
        
        [System.Xml.Serialization.SoapEnumAttribute("Less-Than")]
        LessThan,
    }
}
