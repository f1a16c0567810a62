 namespace MiVBCommon.ConfigData.MiXML {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class CmdResponse {
        
        private Result resultField;
        
        private string errorStringField;
        
        private string operationField;
        
        private string viewIdField;
        
        private int? numRecordsField;
        
        private bool numRecordsFieldSpecified;
        
        private Field[] tupleField;
        
        private ViewDesc viewDescField;
        
        private int? returnedNField;
        
        private bool returnedNFieldSpecified;
        
        private Field[][] tupleListField;
        
        public Result result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string errorString {
            get {
                return this.errorStringField;
            }
            set {
                this.errorStringField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string operation {
            get {
                return this.operationField;
            }
            set {
                this.operationField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string viewId {
            get {
                return this.viewIdField;
            }
            set {
                this.viewIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public int? numRecords {
            get {
                return this.numRecordsField;
            }
            set {
                this.numRecordsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool numRecordsSpecified {
            get {
                return this.numRecordsFieldSpecified;
            }
            set {
                this.numRecordsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public Field[] tuple {
            get {
                return this.tupleField;
            }
            set {
                this.tupleField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ViewDesc viewDesc {
            get {
                return this.viewDescField;
            }
            set {
                this.viewDescField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public int? returnedN {
            get {
                return this.returnedNField;
            }
            set {
                this.returnedNField = value;
            }
        }
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool returnedNSpecified {
            get {
                return this.returnedNFieldSpecified;
            }
            set {
                this.returnedNFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public Field[][] tupleList {
            get {
                return this.tupleListField;
            }
            set {
                this.tupleListField = value;
            }
        }
    }
} 
