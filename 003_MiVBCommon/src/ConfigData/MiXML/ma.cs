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
    [System.Web.Services.WebServiceBindingAttribute(Name="ma", Namespace="https://www.mitel.com/MiXML/ma")]
    public class ma : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ma() {
            this.Url = "http://127.0.0.1:18000";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="https://www.mitel.com/MiXML/ma", ResponseNamespace="https://www.mitel.com/MiXML/ma")]
        public CmdResponse getFirstTuple(int sessionId, string viewId) {
            object[] results = this.Invoke("getFirstTuple", new object[] {
                        sessionId,
                        viewId});
            return ((CmdResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="https://www.mitel.com/MiXML/ma", ResponseNamespace="https://www.mitel.com/MiXML/ma")]
        public CmdResponse getNextTuple(int sessionId, string viewId, FieldIn[] tuple) {
            object[] results = this.Invoke("getNextTuple", new object[] {
                        sessionId,
                        viewId,
                        tuple});
            return ((CmdResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="https://www.mitel.com/MiXML/ma", ResponseNamespace="https://www.mitel.com/MiXML/ma")]
        public CmdResponse getMetaData(int sessionId, string viewId) {
            object[] results = this.Invoke("getMetaData", new object[] {
                        sessionId,
                        viewId});
            return ((CmdResponse)(results[0]));
        }
        
    }
}
