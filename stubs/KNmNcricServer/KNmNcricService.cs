// Stand-in for the KNmNcric application server (a whole host program, not rebuilt here).
// It does none of the real server's business work: each call checks the session's login and answers with
// what it received and the session's user and company, so that a caller can see what arrived.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmNcricBD.ServiceReference;

namespace KNmNcricServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmNcricService : IKNmNcricWCF
    {
        // user -> password; filled by whoever hosts the service before it is opened
        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();

        string user;
        string empresa = "";

        public static ServiceHost Host(string address)
        {
            var host = new ServiceHost(typeof(KNmNcricService));
            host.AddServiceEndpoint(typeof(IKNmNcricWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        string Eco(params object[] recibido)
        {
            if (user == null)
                throw new FaultException("No hay una sesión abierta: ingrese con ProgramLogin");
            return string.Join("|", recibido.Select(Texto)) + "|" + user + "|" + empresa;
        }

        static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : string.Join(",", arreglo.Select(Texto));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = Convert.ToString(pDataIN[0]), clave;
            if (!Users.TryGetValue(usuario, out clave) || clave != Convert.ToString(pDataIN[1]))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o contraseña incorrectos";
                return 1;
            }
            user = usuario;
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = Eco(ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Eco(ProviderName, Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Eco(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Eco("dsp" + empresa);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Eco(ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Eco(ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Eco(ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Eco(pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Eco();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas " + Eco(pStCodProg));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (object)Eco(programa, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Eco(pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Eco(pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Eco(pDataIN) };
            pStError = "";
            return 0;
        }
    }
}
