namespace KNmUbifiBD.ServiceReference
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), ServiceContract(ConfigurationName = "ServiceReference.IKNmUbifiWCF", Namespace = "http://kactus", SessionMode = SessionMode.Required)]
    public interface IKNmUbifiWCF
    {
        #region Methods - AS
        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmUbifiWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmUbifiWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[])), OperationContract(Action = "http://kactus/IKNmUbifiWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmUbifiWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmUbifiWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmUbifiWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmUbifiWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/AS_Execute", ReplyAction = "http://kactus/IKNmUbifiWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #endregion

        #region Methods - IKNmUbiFiWCF

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmUbifiWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[])), OperationContract(Action = "http://kactus/IKNmUbifiWCF/Generic", ReplyAction = "http://kactus/IKNmUbifiWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmUbifiWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmUbifiWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmUbifiWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[])), OperationContract(Action = "http://kactus/IKNmUbifiWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmUbifiWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmUbifiWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmUbifiWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [ServiceKnownType(typeof(object[])), OperationContract(Action = "http://kactus/IKNmUbifiWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmUbifiWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion
    }
}
