/*
 * Declares the COM-visible contract, with a fixed interface GUID, that KNmNcric implements
 * alongside Midas.IAppServer and forwards to the WCF service through a channel.
 */
using System;
using Midas;
using System.Runtime.InteropServices;

namespace KNmNcricBD
{
    [Guid("1A952607-CD18-4CEA-9FA1-1545E33FC4A9")]
    [ComVisible(true)]
    public interface IKNmNcric
    {

        /// <summary>
        /// Must be called first: the implementation builds the service channel here and keeps the
        /// endpoint for later reconnects.
        /// </summary>
        void Set_Appserver(string server, string serviceName);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
