namespace MiVBCommon.ConfigData.MiXML {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.SoapTypeAttribute(TypeName="Result", Namespace="https://www.mitel.com/MiXML/ss")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    public enum Result1 {
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Success")]
        MissRCSuccess,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Invalid-Session-Id")]
        MissRCInvalidSessionId,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Invalid-Command-Id")]
        MissRCInvalidCommandId,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Invalid-Username")]
        MissRCInvalidUsername,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Invalid-Password")]
        MissRCInvalidPassword,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Invalid-ICP-IP-Address")]
        MissRCInvalidICPIPAddress,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Invalid-MiXML-Version")]
        MissRCInvalidMiXMLVersion,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Missing-Certificate")]
        MissRCMissingCertificate,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Missing-Authorization-Data")]
        MissRCMissingAuthorizationData,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Server-Error-Out-Of-Resources")]
        MissRCServerErrorOutOfResources,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Server-Error-Invalid-Comment")]
        MissRCServerErrorInvalidComment,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Server-Error-Invalid-ICP-In-Session")]
        MissRCServerErrorInvalidICPInSession,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Server-Error-Invalid-Versions-Buffer")]
        MissRCServerErrorInvalidVersionsBuffer,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-ICP-Communication-Failure")]
        MissRCICPCommunicationFailure,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-ICP-Response-Not-Received")]
        MissRCICPResponseNotReceived,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Permissions-Problem")]
        MissRCPermissionsProblem,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Failed-in-ICP")]
        MissRCFailedinICP,
        
        [System.Xml.Serialization.SoapEnumAttribute("MissRC-Security-Violation")]
        MissRCSecurityViolation,
    }
}
