namespace MiVBCommon.ConfigData.MiXML {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class Field {
        
        private string fieldNameField;
        
        private string valueField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class FieldIn {
        
        private string fNameField;
        
        private string fValField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fName {
            get {
                return this.fNameField;
            }
            set {
                this.fNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fVal {
            get {
                return this.fValField;
            }
            set {
                this.fValField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class ViewDesc {
        
        private FieldDesc[] fieldDescListField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public FieldDesc[] fieldDescList {
            get {
                return this.fieldDescListField;
            }
            set {
                this.fieldDescListField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class FieldDesc {
        
        private EnumFieldDesc enumFieldDescField;
        
        private BoolFieldDesc boolFieldDescField;
        
        private IntFieldDesc intFieldDescField;
        
        private PairFieldDesc pairFieldDescField;
        
        private StringFieldDesc stringFieldDescField;
        
        private UnsignedIntFieldDesc unsignedIntFieldDescField;
        
        private Utf8FieldDesc utf8FieldDescField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public EnumFieldDesc enumFieldDesc {
            get {
                return this.enumFieldDescField;
            }
            set {
                this.enumFieldDescField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public BoolFieldDesc boolFieldDesc {
            get {
                return this.boolFieldDescField;
            }
            set {
                this.boolFieldDescField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public IntFieldDesc intFieldDesc {
            get {
                return this.intFieldDescField;
            }
            set {
                this.intFieldDescField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public PairFieldDesc pairFieldDesc {
            get {
                return this.pairFieldDescField;
            }
            set {
                this.pairFieldDescField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public StringFieldDesc stringFieldDesc {
            get {
                return this.stringFieldDescField;
            }
            set {
                this.stringFieldDescField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public UnsignedIntFieldDesc unsignedIntFieldDesc {
            get {
                return this.unsignedIntFieldDescField;
            }
            set {
                this.unsignedIntFieldDescField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public Utf8FieldDesc utf8FieldDesc {
            get {
                return this.utf8FieldDescField;
            }
            set {
                this.utf8FieldDescField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class EnumFieldDesc {
        
        private string fieldNameField;
        
        private EnumItem[] enumListField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public EnumItem[] enumList {
            get {
                return this.enumListField;
            }
            set {
                this.enumListField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class EnumItem {
        
        private int enumIdField;
        
        private string valueField;
        
        public int enumId {
            get {
                return this.enumIdField;
            }
            set {
                this.enumIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class BoolFieldDesc {
        
        private string fieldNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class IntFieldDesc {
        
        private string fieldNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class PairFieldDesc {
        
        private string fieldNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class StringFieldDesc {
        
        private string fieldNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class UnsignedIntFieldDesc {
        
        private string fieldNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    public class Utf8FieldDesc {
        
        private string fieldNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
    }
}
