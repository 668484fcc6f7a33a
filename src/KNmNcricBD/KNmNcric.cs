/*
 * Exposes a COM-visible object that forwards the Midas.IAppServer provider calls and the IKNmNcric
 * application methods to a WCF service channel, turning failures into COMException for the COM
 * caller. Set_Appserver has to run first to build the channel, then ProgramLogin, whose input is
 * saved so a lost connection can be rebuilt. On a CommunicationException, the provider calls other
 * than AS_Execute rebuild the channel and replay the login through InicializaServer.
 * AS_ApplyUpdates then still reports the failure, while the other provider calls retry once.
 * Dispose closes the channel, or aborts it if faulted.
 */
using System;
using KactusDiscovery;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KNmNcricBD.ServiceReference;

namespace KNmNcricBD
{
    /// <summary>
    /// AutoDual has COM generate a class interface usable by both early and late binding, and the
    /// ProgId lets COM clients create the object by name.
    /// </summary>
    [Guid("32EFA52F-FBAA-4C6D-B7E1-4FD215215C66")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmNcricBD.KNmNcric")]

    public class KNmNcric : IKNmNcric, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name to the COMException text for timeouts and
        /// communication failures in most methods.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Set only by Set_Appserver. Until then it is null, and any forwarding call fails with a
        /// NullReferenceException that the catch-all rewraps as a COMException.
        /// </summary>
        private IKNmNcricWCF com;

        //Variables globales
        Object g_data_in;
        /// <summary>
        /// g_data_in holds the login input saved by ProgramLogin; this field and g_Txterror receive
        /// the output and error text when InicializaServer replays that login.
        /// </summary>
        Object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Kept by Set_Appserver so InicializaServer can rebuild the channel to the same endpoint.
        /// </summary>
        string g_server;
        string g_serviceName;

        /// <summary>
        /// Rebuilds the channel and replays the last login with the saved input, so Set_Appserver
        /// and ProgramLogin must both have run before. A non-zero login result throws a
        /// COMException with the service's error text. That exception, or any thrown by
        /// ProgramLogin, leaves through the catch block of the method that called this.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string server, string serviceName)
        {
            g_server = server;
            g_serviceName = serviceName;
            // The contract requires sessions, so a new channel carries none of the old session
            // state; that is why InicializaServer follows this with a login.
            com = new KactusDiscovery.ServiceWrapper<IKNmNcricWCF>(server, serviceName).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Applies a delta through the service. On a communication failure the channel is rebuilt
        /// and the login replayed, but the update is not resent, so the caller still gets a
        /// COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            int countError = 0;
            try
            {
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out countError, ref OwnerData);
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // ahead of the CommunicationException one; the compiler rejects the reverse order.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                InicializaServer();
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            // ErrorCount is only assigned once the service call has succeeded.
            ErrorCount = countError;
            // A null result goes back as DBNull.Value, so the COM caller receives a null variant
            // instead of a null reference.
            if (ret == null)
            {
                return System.DBNull.Value;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// The service takes Params as object[], while COM passes a plain object, so the value is
        /// normalized into an array before the call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object ret;

            int rowCount = 0;

            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; }

            object[] parametros;

            // An array is sent as it stands; anything else becomes a one-element array. For
            // example, Params = 5 gives {5}, DBNull gives {""} through the step above, and null
            // gives {null}.
            if (Params != null && !(Params is DBNull) && Params is object[])
                parametros = ((object[])Params);
            else
            {
                parametros = new object[1];
                parametros.SetValue(Params, 0);
            }

            try
            {
                ret = com.AS_GetRecords(ProviderName, Count, out rowCount, Options, CommandText, ref parametros, ref OwnerData);
                // The caller's Params comes back as an empty string; anything the service writes
                // into parametros is not copied back.
                Params = "";
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once. The retry runs outside the try, so if it fails, its
                // exception reaches the caller without a COMException wrapper.
                InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out rowCount, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            RecsOut = rowCount;
            return ret;
        }

        /// <summary>
        /// DBNull Data is sent as {""}; null passes through as a null array. Any other non-array
        /// value throws InvalidCastException straight to the caller, since the cast runs before the
        /// try.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;

            if (!(Data is DBNull))
                parametros = ((object[])Data);
            else
            {
                parametros = new object[1];
                parametros.SetValue("", 0);
            }
            object ret;
            try
            {
                ret = com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single retry after reconnecting as in AS_GetRecords, with the retry's own
                // failure left unwrapped.
                InicializaServer();
                ret = com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

            return ret;
        }

        public object AS_GetProviderNames()
        {
            object ret;
            try
            {
                ret = com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                ret = com.AS_GetProviderNames();
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// OwnerData travels by reference to the service and back, on the first call and on the
        /// retry alike.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object ret;
            try
            {
                ret = com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                ret = com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Row and RequestType are forwarded untouched; only communication failures trigger the
        /// reconnect and single retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object ret;
            try
            {
                ret = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                ret = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Unlike the other provider calls, a communication failure here triggers no reconnect; its
        /// message is passed on alone, without the type name or the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The input is saved in g_data_in before the call so InicializaServer can replay it on a
        /// new channel. The cast throws inside the try for a non-array and is rewrapped with its
        /// message only. The status comes from the service: InicializaServer treats non-zero as
        /// failure, with the error in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] data_in = new object[4];
            object[] data_out = new object[2];
            int ret;
            try
            {
                g_data_in = p_data_in;
                data_in = (object[])p_data_in;
                ret = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new COMException(c.Message);
                }
                else
                    throw new COMException(c.Message);
            }
            catch (System.TimeoutException te)
            {
                // Timeouts and other errors here keep only the exception message, without the type
                // name.
                throw new COMException(te.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
            return ret;
        }

        /// <summary>
        /// DBNull input is sent as {""}. Any other value is cast to object[] before the try, so a
        /// non-array throws an unwrapped InvalidCastException. No reconnect is tried on
        /// communication failures.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;

            if (pDataIN is System.DBNull)
            {
                data_in = new object[1];
                data_in.SetValue("", 0);
            }
            else
                data_in = ((object[])pDataIN);
            object[] data_out;
            int ret;
            try
            {
                ret = com.Generic(data_in, out data_out);
                pDataOUT = data_out;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Like Generic and every method after it, this does not reconnect on a communication
        /// failure. The COMException text is the exception type name, two spaces and the inactivity
        /// text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            DateTime ret;
            try
            {
                ret = com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            return ret;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// The cast runs before the try, so a non-array pArrPrograma throws an unwrapped
        /// InvalidCastException. pDataOUT receives the service's array only when the call succeeds.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] programas = (object[])pArrPrograma;           
            try
            {
                object[] pDatos;
                com.BuscarPathProgramaArreglo(programas, pStParams, pStTipUsua, pStCodUsua, out pDatos);
                pDataOUT = pDatos;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// The cast is inside the try, so a non-array input surfaces as a COMException naming
        /// InvalidCastException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            object[] data_in = new object[4];
            int ret;
            try
            {
                data_in = (object[])pDataIN;
                ret = com.GenerarRMT(data_in);               
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Sends the input array to the service with no result. A bad cast is rewrapped like any
        /// other error, since it happens inside the try.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                com.AsignaEmpresa(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }            
        }

        /// <summary>
        /// The cast runs before the try, unlike GenerarRMT, so a non-array input escapes unwrapped.
        /// The status and pStError are whatever the service returns.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            object[] data_in = (object[])pDataIN;
            object[] data_out;
            int ret;
            try
            {                
                ret = com.EjecutarSQL(data_in, out data_out , out pStError);
                pDataOUT = data_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            return ret;
         }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead. A null
        /// channel, when Set_Appserver never ran, is skipped.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                    ((IClientChannel)com).Close();
        }
    }
}
