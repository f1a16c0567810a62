namespace MiVBCommon.ConfigData.MiXML {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ss", Namespace="https://www.mitel.com/MiXML/ss")]
    public class ss : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ss() {
            this.Url = "http://127.0.0.1:18000";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="https://www.mitel.com/MiXML/ss", ResponseNamespace="https://www.mitel.com/MiXML/ss")]
        public CmdResponse1 Login(int commandId, string pbxAddress, string user, string password, string version, string certificate, out string serverCertificate) {
            object[] results = this.Invoke("Login", new object[] {
                        commandId,
                        pbxAddress,
                        user,
                        password,
                        version,
                        certificate});
            serverCertificate = ((string)(results[1]));
            return ((CmdResponse1)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="https://www.mitel.com/MiXML/ss", ResponseNamespace="https://www.mitel.com/MiXML/ss")]
        public CmdResponse1 Logout(int sessionId, int commandId) {
            object[] results = this.Invoke("Logout", new object[] {
                        sessionId,
                        commandId});
            return ((CmdResponse1)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="https://www.mitel.com/MiXML/ss", ResponseNamespace="https://www.mitel.com/MiXML/ss")]
        public CmdResponse1 Tickle(int sessionId, int commandId) {
            object[] results = this.Invoke("Tickle", new object[] {
                        sessionId,
                        commandId});
            return ((CmdResponse1)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="https://www.mitel.com/MiXML/ss", ResponseNamespace="https://www.mitel.com/MiXML/ss")]
        public CmdResponse1 Versions(int sessionId, int commandId, out string versions) {
            object[] results = this.Invoke("Versions", new object[] {
                        sessionId,
                        commandId});
            versions = ((string)(results[1]));
            return ((CmdResponse1)(results[0]));
        }
        
    }
}
