/*
 * Lets COM clients reach a WCF service: each member of the COM interface and of Midas.IAppServer
 * forwards to a matching call on an IVicapService channel. Set_Appserver builds that channel and
 * must run before anything else, and ProgramLogin stores its input for later reuse. Before
 * forwarding, loose COM values such as DBNull or single values are turned into the object arrays
 * the service expects. Service faults and unexpected errors are rethrown as COMException. For
 * several calls, a CommunicationException or TimeoutException instead makes InicializaServer
 * rebuild the channel and replay the stored login, and the call is then retried once.
 */
using System;

using System.Runtime.InteropServices;

using KactusDiscovery;
using KNmVicapBD.ServiceReference;

namespace KNmVicapBD
{
    /// <summary>
    /// COM clients create this class by its ProgId, and AutoDual exposes its public members, the
    /// IAppServer ones included, through a generated class interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6D648F86-B1CD-431D-AC83-25C15EC0AC7D")]
    [ProgId("KNmVicapBD.KNmVicap")]

    public class KNmVicap : IKNmVicap , Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF client channel used by every forwarding method. It is null until Set_Appserver runs,
        /// and InicializaServer replaces it when reconnecting.
        /// </summary>
        IVicapService com;
        /// <summary>
        /// Input of the most recent ProgramLogin call. InicializaServer replays it so the rebuilt
        /// channel is logged in with the same data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; the error text becomes the
        /// exception message if that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Server and port from the last Set_Appserver call, kept so InicializaServer can rebuild
        /// the channel to the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Appended after the exception type name when a communication or timeout error is reported
        /// to the COM caller rather than retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        // Constructor
        public KNmVicap()
        {
        }

        /// <summary>
        /// Reconnects after a channel failure: it builds a new channel from the stored endpoint,
        /// then logs in again. It relies on g_servidor, g_puerto and g_data_in having been set by
        /// earlier Set_Appserver and ProgramLogin calls.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto );
            // Only a return value of 1 counts as a failed login here. ProgramLogin returns 0 when
            // the login itself hits a communication or timeout error, so that case does not throw
            // at this point.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        /// <summary>
        /// Sets the endpoint for all later calls; every other member uses the channel created here.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            // Stored so a later reconnect can call this method again with the same values.
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // The channel comes from the wrapper's Channel property; Dispose later casts it to
            // IClientChannel to close it.
            this.com = new ServiceWrapper<IVicapService>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Forwards a batch of updates. Communication and timeout errors cause one reconnect and
        /// retry, and a null result is turned into DBNull.Value.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object d;

            try
            {
                // FaultException derives from CommunicationException, so its catch must stay above
                // the CommunicationException one. Otherwise service faults would trigger a
                // reconnect instead of being reported.
                d = com.AS_ApplyUpdates(ProviderName,Delta,MaxErrors, out ErrorCount, ref OwnerData);

                // A null result goes back to COM as DBNull.Value, never as null; the retry paths
                // below do the same.
                if (d == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return d;
                }
              
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs inside the catch block, so if it fails again the exception is not
                // caught by the sibling handlers and reaches the caller unwrapped.
                InicializaServer();
          d = com.AS_ApplyUpdates(ProviderName,Delta,MaxErrors, out ErrorCount, ref OwnerData);

                if (d == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return d;
                }
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
          d = com.AS_ApplyUpdates(ProviderName,Delta,MaxErrors, out ErrorCount, ref OwnerData);

                if (d == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return d;
                }
            }
            catch (Exception e)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidCastException" directly followed by the message text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments into a string and an object array before asking the service
        /// for records. Communication and timeout errors cause one reconnect and retry.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service always receives a string, so a missing command text is sent as an empty
            // one.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull parameter becomes an empty string and is then wrapped by the branch below,
            // so the service receives a one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }
            object[]  n;
            // An object array is passed through as it is. Any other value, such as 5, is wrapped
            // into a one-element array {5}.
            if (Params is System.Object[] && !(Params is DBNull))
            {
                 n = (object[])Params;
            }
            else
            {
                n = new object[1];
                n[0] = Params;
            }
            object d;

            try
            {

                d = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref n, ref OwnerData);
                // After each call the caller's Params is set to an empty string; the array the
                // service may update through ref n is not copied back.
                Params = "";
                return d;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                d = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref n, ref OwnerData);
                Params = "";
                return d;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                d = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref n, ref OwnerData);
                Params = "";
                return d;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards a data request. Communication errors cause one reconnect and retry, while
        /// timeouts are reported with the inactivity text and not retried.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] n;
            // This cast sits before the try, so a value that is neither DBNull nor an object array
            // raises InvalidCastException directly instead of a COMException.
            if (!(Data is DBNull))
            {
                n = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                n = new object[1];
                n[0] = "";
            }
            try
            {

                return com.AS_DataRequest(ProviderName,n);
              
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName,n);
               
            }
            catch (System.TimeoutException t)
            {
                // The exception type name is followed directly by the inactivity text, with no
                // separator.
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);

            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's provider names. It uses the same policy as AS_DataRequest: one
        /// reconnect and retry on communication errors, and no retry on timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {

                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch(System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards the parameter request with OwnerData passed by reference both ways.
        /// Communication errors cause one reconnect and retry, and timeouts are not retried.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch(System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards a row request unchanged. It follows the same reconnect and retry policy as
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {

                return com.AS_RowRequest(ProviderName, Row,RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType,  ref OwnerData);
            }
            catch (System.TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Runs a provider command with no reconnect: communication errors and timeouts are both
        /// turned into COMException straight away.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel and returns the service's code along with its output and
        /// error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer can replay this exact
                // input after a reconnect.
                g_data_in = p_data_in;
                // The input must be an object array. Any other type throws InvalidCastException,
                // which the last catch turns into a COMException.
                object[] pin = (object[])p_data_in ;
                object[] pout;
                int retorno = com.ProgramLogin(pin, out pout, out p_txtError);
                p_data_out = pout;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
             }
            catch (System.ServiceModel.CommunicationException e)
            {
                 // Unlike most members, a communication or timeout failure here does not throw. It
                 // returns 0, sets the output to the integer 0, and puts the exception message in
                 // the error text.
                 p_data_out = 0;
                 p_txtError = e.Message;
                 return 0;
            }
            catch (System.TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 0;
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request. No error is retried here, and communication and timeout
        /// errors are reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pin;
            // DBNull becomes a one-element array {""}. Any other value is cast before the try, so
            // a non-array value raises InvalidCastException uncaught.
            if (pDataIN is DBNull)
            {
                 pin = new object[1];
                 pin[0] = "";
            }
            else
            {
                pin = (object[])pDataIN;
            }


            try
            {

                object[] pout;
                int retorno = com.Generic(pin, out pout);
                pDataOUT = pout;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // The communication error message is replaced by the type name plus the inactivity
                // text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date. All errors become COMException, and for communication and
        /// timeout errors the type name is joined to the inactivity text by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the program code. Its error handling matches BuscarFechaServidor, with no
        /// retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the program array along with the parameter, user type and user code strings, and
        /// hands the service's output array back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array value is reported as a COMException
                // holding "System.InvalidCastException" plus its message.
                object[] pin = (object[])pArrPrograma;
                object[] pout;
                com.BuscarPathProgramaArreglo(pin, pStParams, pStTipUsua, pStCodUsua, out pout);
                pDataOUT = pout;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array and returns the service's integer result. It uses the
        /// same two-space error format as the calls above, with no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pin = (object[])pDataIN;

                return com.GenerarRMT(pin);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array and forwards it. Errors are handled as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pin = (object[])pDataIN;

                com.AsignaEmpresa(pin);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards an SQL request. Communication and timeout errors cause one reconnect and retry,
        /// in the same way as AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pin;
            object[] pout;
            int retorno;
            try
            {

                 // A cast failure here is caught by the final handler and reported with the
                 // exception type name.
                 pin = (object[])pDataIN;

                 retorno = com.EjecutarSQL(pin, out pout, out pStError);
                pDataOUT = pout; 
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                 // The input is cast again because the retry path cannot rely on pin having been
                 // assigned before the original call failed.
                 pin = (object[])pDataIN;

                 retorno = com.EjecutarSQL(pin, out pout, out pStError);
                pDataOUT = pout; 
                return retorno;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                 pin = (object[])pDataIN;

                 retorno = com.EjecutarSQL(pin, out pout, out pStError);
                pDataOUT = pout; 
                return retorno;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards a transaction request and returns its code, output array and error text. No
        /// error is retried, and communication and timeout errors are reported with the inactivity
        /// text.
        /// </summary>
        public int ManejoTransac(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pin = (object[])pDataIn;
                object[] pout;
                int retorno = com.ManejoTransac(pin, out pout, out pStError);
                pDataOut = pout;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Releases the channel. A faulted channel is aborted, because closing a faulted WCF
        /// channel throws, and any other channel is closed normally.
        /// </summary>
        public void Dispose()
        {
            // Nothing is released if Set_Appserver was never called.
            if (this.com != null)
            {
                if (((System.ServiceModel.IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)this.com).Close();
                } 
            }
            
        }
    }
}
