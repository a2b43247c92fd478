/*
 * Exposes a WCF service to COM clients. AppServerProxy implements the Midas IAppServer calls and a
 * set of extra operations by forwarding each one to an IProgramService channel held in com, and
 * turns service errors into COMException. Set_Appserver must run first to build the channel, and
 * ProgramLogin then records its input so a later reconnect can log in again with the same data.
 * When a call fails with a CommunicationException, several methods call InicializaServer, which
 * rebuilds the channel from the stored host and port, repeats the login and retries the call once.
 * The other methods, and timeouts in most methods, report the failure to the caller with the
 * Message text instead.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using ProgramAccess.ServiceReference;
using Midas;

namespace ProgramAccess
{
    /// <summary>
    /// COM interface for the operations outside IAppServer; the fixed Guid keeps its identity the
    /// same each time the assembly is registered, so COM clients that bound to it keep working.
    /// </summary>
    [Guid("45E4A95B-04EA-4112-AF7C-931DA4CD573C")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// call goes through; calling it again replaces that channel.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's result code, and InicializaServer treats 1 as a failed login.
        /// Connection errors and timeouts are not thrown: they return 0, with the message in
        /// p_txtError.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        
    }

    /// <summary>
    /// AutoDual exposes the public members both through the vtable and through IDispatch late
    /// binding, and the ProgId lets COM clients create the object by that name.
    /// </summary>
    [ComVisible(true)]
    [Guid("00FE62DC-FAC3-4E3B-9EC9-2AF579B806C3")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCacsjBD.KNmCacsj")]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Login input from the last ProgramLogin call, which InicializaServer replays when the
        /// channel is rebuilt.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        /// <summary>
        /// Receives the error text of the automatic re-login; it becomes the COMException message
        /// when that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused to rebuild the channel after a
        /// lost connection.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended to the exception type name when a timeout, or in some methods a lost
        /// connection, is reported to the caller instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        
        /// <summary>
        /// Null until Set_Appserver runs. A call made before that throws NullReferenceException,
        /// which the general catch turns into a COMException.
        /// </summary>
        private IProgramService com;

        public Object AS_ApplyUpdates(string ProviderName,
                                        Object Delta,
                                        int MaxErrors,
                                        out int ErrorCount,
                                        ref Object OwnerData)
        {
            // Catch order matters here and in every method below: FaultException derives from
            // CommunicationException, so it is handled first, and errors reported by the service
            // reach the caller without a reconnect.
            try
            {
                // Delta is sent to the server, so a timeout, which may come after the server has
                // already applied it, is not retried below.
                object resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant rather than an Empty one.
                return resp == null ? DBNull.Value : resp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again. If that login returns 1, the
                // COMException thrown by InicializaServer ends the call without a retry.
                InicializaServer();
                // The single retry sits outside the try, so if it also fails, its exception
                // reaches the caller as thrown, without the conversions below.
                object resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resp == null ? DBNull.Value : resp;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetRecords(string ProviderName,
                                        int Count,
                                        out int RecsOut,
                                        int Options,
                                        string CommandText,
                                        ref Object Params,
                                        ref Object OwnerData)
        {
            // A null string from the COM side is sent as empty text.
            if (CommandText == null)
                CommandText = "";

            // A Null variant becomes empty text, which the next step wraps, so DBNull.Value is
            // sent as new object[] { "" }.
            if (Params is DBNull)
                Params = "";

            object[] val;
            // The contract takes object[] by ref, so an array is passed as it is and any other
            // single value is wrapped. For example, Params = 5 gives val = { 5 }.
            if (Params is object[] && !(Params is DBNull))
                val = (object[])Params;
            else
            {
                val = new object[1];
                val[0] = Params;
            }

            try
            {
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref val, ref OwnerData);
                // Params is reset to empty text, so whatever the service writes back into val does
                // not reach the COM caller.
                Params = "";
                return resp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref val, ref OwnerData);
                Params = "";
                return resp;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also leads to a reconnect and one
                // retry.
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref val, ref OwnerData);
                Params = "";
                return resp;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_DataRequest(string ProviderName,
                                        Object Data)
        {
            object[] val;
            // The cast runs before the try, so a Data value that is neither DBNull nor object[]
            // raises InvalidCastException without the COMException wrapping. A null Data casts to
            // a null array and is sent unchanged.
            if (!(Data is DBNull))
            { val = (object[])Data; }
            else
            {
                val = new object[1];
                val[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, val);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, val);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same forwarding as AS_GetParams and AS_RowRequest, with one reconnect and retry
        /// on a lost connection; timeouts are reported with Message.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetParams(string ProviderName,
                                        ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(string ProviderName,
                                        Object Row,
                                        int RequestType,
                                        ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName,
                                        string CommandText,
                                        ref Object Params,
                                        ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Execute never reconnects: a lost connection is reported with the exception's own
                // message, without the type name or Message.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Re-creates the channel and repeats the login with the data stored by the last
        /// ProgramLogin. Because the contract requires a session, the new channel starts a fresh
        /// session that has not logged in. If the connection fails during this login, ProgramLogin
        /// returns 0, so nothing is thrown here and the caller's retry runs on the new channel.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            int respuesta = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (respuesta == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so the data is kept even when this login
                // fails, and it is what InicializaServer replays.
                g_data_in = p_data_in;
                // The input must be an object[]. Anything else fails this cast and surfaces as a
                // COMException through the last catch.
                object[] p_data = (object[])p_data_in;
                object[] p_data_aux;
                int retorno = com.ProgramLogin(p_data, out p_data_aux, out p_txtError);
                p_data_out = p_data_aux;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comEx)
            {
                // p_data_out gets a boxed 0 because out parameters must be assigned before the
                // method returns normally.
                p_data_out = 0;
                p_txtError = comEx.Message;
                return 0;
            }
            catch (TimeoutException toEx)
            {
                p_data_out = 0;
                p_txtError = toEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_data_in;
            // DBNull.Value is sent as a one-element array holding empty text. The cast is outside
            // the try, so a value that is not an object[] raises InvalidCastException without the
            // wrapping.
            if (!(pDataIN is DBNull))
                p_data_in = (object[])pDataIN;
            else
            {
                p_data_in = new object[1];
                p_data_in[0] = "";
            }

            try
            {
                object[] p_data_out;
                int retorno = com.Generic(p_data_in, out p_data_out);
                pDataOUT = p_data_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // There is no reconnect here: a lost connection is reported the same way as a
                // timeout, with the type name and Message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the handlers put two spaces between the exception type name and
                // the text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException whose text starts with the InvalidCastException type name.
                object[] p_data_in = (object[])pArrPrograma;
                object[] p_data_out;
                com.BuscarPathProgramaArreglo(p_data_in, pStParams, pStTipUsua, pStCodUsua, out p_data_out);
                pDataOUT = p_data_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_data_in = (object[])pDataIN;
                return com.GenerarRMT(p_data_in);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_data_in = (object[])pDataIN;
                com.AsignaEmpresa(p_data_in);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A non-array input fails here and is reported by the general catch as a
                // COMException.
                object[] pData = (object[])pDataIN;
                object[] p_data_out;
                int retorno = com.EjecutarSQL(pData, out p_data_out, out pStError);
                pDataOUT = p_data_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection leads to a reconnect and the statement is sent once more. The
                // repeated cast and call are outside the try, so a second failure reaches the
                // caller unconverted.
                InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] p_data_out;
                int retorno = com.EjecutarSQL(pData, out p_data_out, out pStError);
                pDataOUT = p_data_out;
                return retorno;
            }
            catch (TimeoutException ex)
            {
                // The statement may have run on the server before the timeout, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The values are kept so InicializaServer can rebuild the channel after a lost connection.
        /// Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The old channel is aborted rather than closed, which ends it at once without a
            // closing exchange and does not throw on a faulted channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel becomes the target of every later call. It does not share the old
            // channel's session, so ProgramLogin has to run on it again.
            com = new ServiceWrapper<IProgramService>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted;
                // a channel in any other state gets an orderly close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }


    }
}
