/*
 * Declares the COM-visible interface, fixed by its GUID, through which COM clients pick a server
 * and port, log in, and then make generic, SQL, transaction and lookup calls. Data passes as
 * untyped object values, and results come back through out parameters or an int code.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmVicapBD
{
    [ComVisible(true)]
    [Guid("34757B9B-4797-471C-9F01-1E7002FF10E3")]
    public interface IKNmVicap 
    {

        void Set_Appserver(string pStServidor,string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int  EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int ManejoTransac(object pDataIn, out object pDataOut, out string pStError);
    }
}
