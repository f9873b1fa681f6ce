using System;
using System.ServiceModel;
using System.CodeDom.Compiler;

namespace KNmVicapBD.ServiceReference

{

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmVicapWCF", SessionMode = SessionMode.Required)]
    public interface IVicapService
    {
        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmVicapWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);


        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmVicapWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmVicapWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmVicapWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmVicapWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmVicapWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AS_Execute", ReplyAction = "http://kactus/IKNmVicapWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmVicapWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/Generic", ReplyAction = "http://kactus/IKNmVicapWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmVicapWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmVicapWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmVicapWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmVicapWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmVicapWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmVicapWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmVicapWCF/ManejoTransac", ReplyAction = "http://kactus/IKNmVicapWCF/ManejoTransacResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int ManejoTransac(object[] pDataIn, out object[] pDataOut, out string pStError);


    }
}
