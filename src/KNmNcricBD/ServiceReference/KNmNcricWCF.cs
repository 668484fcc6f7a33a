/*
 * Declares the WCF contract the KNmNcric wrapper calls through its channel, with an operation for
 * each method the wrapper forwards. Several parameters are typed object[] where the COM side
 * passes a plain object, so the wrapper casts or wraps values before calling.
 */
using System;
using System.ServiceModel;
using Midas;

namespace KNmNcricBD.ServiceReference
{
    /// <summary>
    /// SessionMode.Required means the binding must support sessions; ConfigurationName is the
    /// contract name matched against the client endpoint configuration.
    /// </summary>
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmNcricWCF", SessionMode = SessionMode.Required)]
    public interface IKNmNcricWCF
    {
        /// <summary>
        /// ServiceKnownType(object[]) lets the serializer carry object[] values through parameters
        /// and results declared as object.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        /// <summary>
        /// Params is ref object[] here, unlike the ref object on the COM side, which is why the
        /// wrapper wraps non-array values before calling.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract]
        object AS_GetProviderNames();

        [OperationContract, ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        /// <summary>
        /// Input and output are arrays here; the wrapper casts the COM object to object[] and hands
        /// back the output array as an object.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract]
        DateTime BuscarFechaServidor();

        [OperationContract]
        void ActualizarSalidas(String pStCodProg);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract, ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out String pStError);
    }
}
