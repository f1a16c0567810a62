namespace MiVBCommon.ConfigData.MiXML {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="https://www.mitel.com/MiXML/ma")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    public enum Result {
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Success")]
        MimaRCSuccess,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-General-Failure")]
        MimaRCGeneralFailure,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Invalid-ViewId")]
        MimaRCInvalidViewId,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Insert-Tuple-Failed")]
        MimaRCInsertTupleFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Update-Tuple-Failed")]
        MimaRCUpdateTupleFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Delete-Tuple-Failed")]
        MimaRCDeleteTupleFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-Cardinality-Failed")]
        MimaRCGetCardinalityFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-First-Tuple-Failed")]
        MimaRCGetFirstTupleFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-Tuple-Failed")]
        MimaRCGetTupleFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-Meta-Data-Failed")]
        MimaRCGetMetaDataFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Search-First-N-Tuples-Failed")]
        MimaRCSearchFirstNTuplesFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Search-Next-N-Tuples-Failed")]
        MimaRCSearchNextNTuplesFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Invalid-Parameter")]
        MimaRCInvalidParameter,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Record-Not-Found")]
        MimaRCRecordNotFound,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Operation-Not-Supported")]
        MimaRCOperationNotSupported,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Tuple-Field-Size-Discrepancy")]
        MimaRCTupleFieldSizeDiscrepancy,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Failed-To-Match-Tuple-Field-Name")]
        MimaRCFailedToMatchTupleFieldName,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Invalid-EventId")]
        MimaRCInvalidEventId,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Invalid-SrvcId")]
        MimaRCInvalidSrvcId,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Invalid-CommId")]
        MimaRCInvalidCommId,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Invalid-Filter")]
        MimaRCInvalidFilter,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Not-Started-Yet")]
        MimaRCNotStartedYet,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Start-FrameWk-Failed")]
        MimaRCStartFrameWkFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Mem-Alloc-Failed")]
        MimaRCMemAllocFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Bind-To-DS-Failed")]
        MimaRCBindToDSFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Register-To-DS-Failed")]
        MimaRCRegisterToDSFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Subscribe-To-DS-Failed")]
        MimaRCSubscribeToDSFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Init-Failed")]
        MimaRCInitFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Already-Init")]
        MimaRCAlreadyInit,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Points-To-Zero")]
        MimaRCPointsToZero,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-No-Adapter")]
        MimaRCNoAdapter,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Not-Supported")]
        MimaRCNotSupported,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Id-Out-Of-Range")]
        MimaRCIdOutOfRange,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-No-Data")]
        MimaRCNoData,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Int-Field-Blank")]
        MimaRCIntFieldBlank,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Not-Bool-Field")]
        MimaRCNotBoolField,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Failed-To-Release")]
        MimaRCFailedToRelease,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Data-Server-Failed")]
        MimaRCDataServerFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Empty-Struct")]
        MimaRCEmptyStruct,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Struct-Not-Clean")]
        MimaRCStructNotClean,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Zero-Num-Fields")]
        MimaRCZeroNumFields,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-ESM-DB-Error")]
        MimaRCESMDBError,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Data-Server-Timeout")]
        MimaRCDataServerTimeout,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Data-Server-Returned-Failure")]
        MimaRCDataServerReturnedFailure,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Unknown-Error")]
        MimaRCUnknownError,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Command-Options-Missing")]
        MimaRCCommandOptionsMissing,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-DispatchedThread-Timed-out-in-MnLib")]
        MimaRCDispatchedThreadTimedoutinMnLib,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-Default-Tuple-Failed")]
        MimaRCGetDefaultTupleFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-Record-By-Key-Failed")]
        MimaRCGetRecordByKeyFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-Field-Map-Failed")]
        MimaRCGetFieldMapFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Get-Field-Id-Failed")]
        MimaRCGetFieldIdFailed,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Field-Descriptor-Null")]
        MimaRCFieldDescriptorNull,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Invalid-Session-ID")]
        MimaRCInvalidSessionID,
        
        [System.Xml.Serialization.SoapEnumAttribute("MimaRC-Security-Violation")]
        MimaRCSecurityViolation,
    }
}
