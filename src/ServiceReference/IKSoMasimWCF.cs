#pragma warning disable 1591

namespace KSoMasimBD.ServiceReference {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valrevia", ConfigurationName="ServiceReference.IKSoMasimWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKSoMasimWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AS_ApplyUpdates", ReplyAction="http://valrevia/IKSoMasimWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AS_GetRecords", ReplyAction="http://valrevia/IKSoMasimWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AS_DataRequest", ReplyAction="http://valrevia/IKSoMasimWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AS_GetProviderNames", ReplyAction="http://valrevia/IKSoMasimWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AS_GetParams", ReplyAction="http://valrevia/IKSoMasimWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AS_RowRequest", ReplyAction="http://valrevia/IKSoMasimWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AS_Execute", ReplyAction="http://valrevia/IKSoMasimWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/ProgramLogin", ReplyAction="http://valrevia/IKSoMasimWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/Generic", ReplyAction="http://valrevia/IKSoMasimWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/BuscarFechaServidor", ReplyAction="http://valrevia/IKSoMasimWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/ActualizarSalidas", ReplyAction="http://valrevia/IKSoMasimWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/BuscarPathProgramaArreglo", ReplyAction="http://valrevia/IKSoMasimWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/GenerarRMT", ReplyAction="http://valrevia/IKSoMasimWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/AsignaEmpresa", ReplyAction="http://valrevia/IKSoMasimWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/EjecutarSQL", ReplyAction="http://valrevia/IKSoMasimWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/EjecutarConsulta", ReplyAction="http://valrevia/IKSoMasimWCF/EjecutarConsultaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarConsulta(string pStSql, object[] pDataIn, int pI, out string pstError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKSoMasimWCF/EnviarCorreo", ReplyAction="http://valrevia/IKSoMasimWCF/EnviarCorreoResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EnviarCorreo(object[] pDataIn, out object[] pDataOut, out string pstError);
    }
}

#pragma warning restore 1591
