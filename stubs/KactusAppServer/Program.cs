// Stand-in for the Kactus application server, which can't be had here. It hosts the
// IVicapService contract on net.tcp and answers each call from its input and from the
// session's state, with in-memory providers; it is no rebuild of the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KNmVicapBD.ServiceReference;

namespace KactusAppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class VicapService : IVicapService
    {
        private static readonly Dictionary<string, object> g_paquetes = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> g_parametros = new Dictionary<string, object>();

        private string g_usuario;
        private object g_empresa;
        private readonly List<string> g_salidas = new List<string>();

        private void ValidaSesion()
        {
            if (g_usuario == null)
            {
                throw new FaultException("La sesion no ha iniciado: ingrese primero con ProgramLogin");
            }
        }

        private static object Busca(Dictionary<string, object> pTabla, string pNombre)
        {
            lock (pTabla)
            {
                object valor;
                return pTabla.TryGetValue(pNombre, out valor) ? valor : null;
            }
        }

        private static void Guarda(Dictionary<string, object> pTabla, string pNombre, object pValor)
        {
            lock (pTabla)
            {
                pTabla[pNombre] = pValor;
            }
        }

        private object[] ConEmpresa(object[] pDataIN)
        {
            return new object[] { g_empresa }.Concat(pDataIN ?? new object[0]).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidaSesion();
            Guarda(g_paquetes, ProviderName, Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidaSesion();
            object paquete = Busca(g_paquetes, ProviderName);
            RecsOut = paquete == null ? 0 : 1;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidaSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidaSesion();
            lock (g_paquetes)
            {
                return string.Join(",", g_paquetes.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidaSesion();
            return Busca(g_parametros, ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidaSesion();
            return Busca(g_paquetes, ProviderName);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidaSesion();
            Guarda(g_parametros, ProviderName, Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (usuario == "" || clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacios";
                return 1;
            }
            g_usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = ConEmpresa(pDataIN);
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidaSesion();
            g_salidas.Add(pStCodProg);
            Console.WriteLine("Salida de " + g_usuario + ": " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidaSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidaSesion();
            g_empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidaSesion();
            pDataOUT = ConEmpresa(pDataIN);
            pStError = "";
            return 0;
        }

        public int ManejoTransac(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            ValidaSesion();
            pDataOut = ConEmpresa(pDataIn);
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        public static ServiceHost AbrirServidor(int pPuerto)
        {
            ServiceHost host = new ServiceHost(typeof(VicapService));
            host.AddServiceEndpoint(typeof(IVicapService), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + pPuerto + "/IVicapService");
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = int.Parse(args[0]);
            AbrirServidor(puerto);
            Console.WriteLine("KactusAppServer escuchando en net.tcp://localhost:" + puerto + "/IVicapService");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
