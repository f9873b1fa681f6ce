/*
 * Checks what KNmVicap hands back for the stub's answers: null becomes DBNull.Value, a DBNull
 * argument travels as one empty item, and server faults and lost or disposed channels surface as
 * COMException. The stub keeps its provider tables in static fields, so they are shared by every
 * session and test in this process.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmVicapBD;
using Xunit;

namespace KNmVicapBD.Tests
{
    // Each test opens the stand-in application server on a free local port and drives
    // KNmVicap as a MIDAS client would: Set_Appserver, ProgramLogin, then the calls.
    public class KNmVicapTests : IDisposable
    {
        private readonly int g_puerto;
        private ServiceHost g_host;

        public KNmVicapTests()
        {
            // Binding to port 0 lets the OS pick a free loopback port. The listener stops at once
            // so the stub host can bind that port number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            g_puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            g_host = KactusAppServer.Program.AbrirServidor(g_puerto);
        }

        public void Dispose()
        {
            g_host.Close();
        }

        /// <summary>
        /// The client is returned whatever the login result, so a test can hold a client whose
        /// login was refused.
        /// </summary>
        private KNmVicap Conectar(string pClave, out int pRetorno, out object pDataOUT, out string pError)
        {
            KNmVicap servidor = new KNmVicap();
            servidor.Set_Appserver("localhost", g_puerto.ToString());
            pRetorno = servidor.ProgramLogin(new object[] { "ana", pClave }, out pDataOUT, out pError);
            return servidor;
        }

        private KNmVicap Conectar()
        {
            int retorno;
            object datos;
            string error;
            return Conectar("secreto", out retorno, out datos, out error);
        }

        [Fact]
        public void ProgramLogin_AcceptsAndRefuses()
        {
            int retorno;
            object datos;
            string error;
            Conectar("secreto", out retorno, out datos, out error).Dispose();
            Assert.Equal(0, retorno);
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal("", error);

            Conectar("", out retorno, out datos, out error).Dispose();
            Assert.Equal(1, retorno);
            Assert.Equal("Usuario o clave vacios", error);
        }

        [Fact]
        public void Providers_ApplyUpdatesThenReadBack()
        {
            KNmVicap servidor = Conectar();
            int errores;
            object ownerData = "";
            // The stub returns null here, and the client is expected to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("dspLeer", new byte[] { 1, 2, 3 }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            int registros;
            object parametros = DBNull.Value;
            // The stub stored the delta under dspLeer, so the same three bytes come back with
            // RecsOut 1. parametros goes in as DBNull.Value and is expected back as an empty
            // string.
            Assert.Equal(new byte[] { 1, 2, 3 }, servidor.AS_GetRecords("dspLeer", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);

            Assert.Equal(new byte[] { 1, 2, 3 }, servidor.AS_RowRequest("dspLeer", "", 0, ref ownerData));
            // Contains is used rather than equality because the static table also holds provider
            // names stored by other tests.
            Assert.Contains("dspLeer", ((string)servidor.AS_GetProviderNames()).Split(','));
            servidor.Dispose();
        }

        [Fact]
        public void Providers_ExecuteKeepsParamsForGetParams()
        {
            KNmVicap servidor = Conectar();
            object parametros = "CODIGO=7";
            object ownerData = "dueno";
            // The stub keeps Params under the provider name, so AS_GetParams reads back CODIGO=7,
            // and ownerData is expected back unchanged.
            servidor.AS_Execute("dspEjecutar", "UPDATE", ref parametros, ref ownerData);
            Assert.Equal("CODIGO=7", servidor.AS_GetParams("dspEjecutar", ref ownerData));
            Assert.Equal("dueno", ownerData);
            servidor.Dispose();
        }

        [Fact]
        public void DataRequestAndGeneric_SendDBNullAsEmptyItem()
        {
            KNmVicap servidor = Conectar();
            Assert.Equal("a,b", servidor.AS_DataRequest("dspDatos", new object[] { "a", "b" }));
            Assert.Equal("", servidor.AS_DataRequest("dspDatos", DBNull.Value));

            object salida;
            // No company was assigned, so the stub's first item is null. The empty second item
            // shows that DBNull.Value was sent as a one-item array holding an empty string.
            Assert.Equal(0, servidor.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { null, "" }, (object[])salida);
            servidor.Dispose();
        }

        [Fact]
        public void CompanySqlAndTransactions_SeeTheAssignedCompany()
        {
            KNmVicap servidor = Conectar();
            servidor.AsignaEmpresa(new object[] { "EMPRESA1" });
            object salida;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "EMPRESA1", "SELECT 1" }, (object[])salida);
            Assert.Equal("", error);
            Assert.Equal(0, servidor.ManejoTransac(new object[] { "COMMIT" }, out salida, out error));
            Assert.Equal(new object[] { "EMPRESA1", "COMMIT" }, (object[])salida);
            servidor.Dispose();
        }

        [Fact]
        public void ServerDateExitsPathsAndRmt()
        {
            KNmVicap servidor = Conectar();
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            TextWriter consola = Console.Out;
            StringWriter impreso = new StringWriter();
            // The stub host runs in this process and writes through Console, so swapping
            // Console.Out captures its line. The finally block restores the writer even if the
            // call throws.
            Console.SetOut(impreso);
            try
            {
                servidor.ActualizarSalidas("NOMINA");
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("NOMINA", impreso.ToString());

            object rutas;
            servidor.BuscarPathProgramaArreglo(new object[] { "NOM", "PER" }, "-x", "A", "ana", out rutas);
            // Each name gets .exe and, because pStParams is not empty, a space and -x. GenerarRMT
            // answers with the item count, 3.
            Assert.Equal(new object[] { "NOM.exe -x", "PER.exe -x" }, (object[])rutas);
            Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));
            servidor.Dispose();
        }

        [Fact]
        public void ServerFault_BecomesComExceptionWithItsMessage()
        {
            KNmVicap servidor = new KNmVicap();
            servidor.Set_Appserver("localhost", g_puerto.ToString());
            int registros;
            object parametros = DBNull.Value;
            object ownerData = "";
            // Without ProgramLogin, the stub's session check throws a FaultException, which is
            // expected to arrive as a COMException carrying the same message.
            COMException e = Assert.Throws<COMException>(() => servidor.AS_GetRecords("dspLeer", -1, out registros, 0, "", ref parametros, ref ownerData));
            Assert.Contains("La sesion no ha iniciado", e.Message);
            servidor.Dispose();
        }

        [Fact]
        public void LostConnection_ReconnectsWithKeptLogin()
        {
            KNmVicap aceptado = Conectar();
            int retorno;
            object datos;
            string error;
            KNmVicap rechazado = Conectar("", out retorno, out datos, out error);

            // Reopening the host on the same port drops both channels, and the new sessions start
            // with no user and no company.
            g_host.Close();
            g_host = KactusAppServer.Program.AbrirServidor(g_puerto);

            object salida;
            // The null company shows the client is expected to log in again with its kept user and
            // password but not reassign the company. The refused client's retry fails, and its
            // login error becomes the exception message.
            Assert.Equal(0, aceptado.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { null, "SELECT 1" }, (object[])salida);
            COMException e = Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal("Usuario o clave vacios", e.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmVicap servidor = Conectar();
            servidor.Dispose();
            // After Dispose, the closed channel is expected to surface as a COMException naming
            // ObjectDisposedException.
            COMException e = Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", e.Message);
        }
    }
}
