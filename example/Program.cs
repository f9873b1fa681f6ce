// Does a MIDAS client's part against KNmVicap: Example.exe host port user password
using System;
using KNmVicapBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmVicap servidor = new KNmVicap();
            // The first two arguments give the server host and port; the user and password come
            // from args[2] and args[3], so four arguments are needed.
            servidor.Set_Appserver(args[0], args[1]);

            object datosLogin;
            string error;
            // The user and password travel as a two-item array. Only a result of 0 leads on to the
            // other calls, and error is printed either way.
            int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosLogin, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login == 0)
            {
                servidor.AsignaEmpresa(new object[] { "EMPRESA1" });

                int errores;
                object ownerData = "";
                // The same ownerData object is passed by reference to both provider calls.
                servidor.AS_ApplyUpdates("dspEjemplo", new byte[] { 1, 2, 3 }, 0, out errores, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: errores " + errores);

                int registros;
                object parametros = DBNull.Value;
                // The cast expects AS_GetRecords to return a byte array; any other result throws
                // InvalidCastException here.
                byte[] paquete = (byte[])servidor.AS_GetRecords("dspEjemplo", -1, out registros, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + BitConverter.ToString(paquete));

                object salida;
                servidor.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out salida, out error);
                Console.WriteLine("EjecutarSQL: " + string.Join(" | ", (object[])salida));

                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            }
            servidor.Dispose();
        }
    }
}
