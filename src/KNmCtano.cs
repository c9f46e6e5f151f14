/*
 * Exposes a sessionful WCF service to COM clients by forwarding each call over one shared channel
 * held in com. Each method turns the COM Object arguments into object[] arrays, calls the matching
 * channel operation and converts WCF errors into COMException, whose message is all a COM caller
 * sees. Set_Appserver must run first to build the channel, then ProgramLogin, which records the
 * login input. After a lost connection or timeout, InicializaServer uses that input and the saved
 * endpoint values to rebuild the session. Some provider calls then retry once, AS_ApplyUpdates and
 * EjecutarSQL reconnect but still throw, and most other methods only throw.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmCtanoBD.ServiceReference;
using KactusDiscovery;
using Midas;

namespace KNmCtanoBD
{
    /// <summary>
    /// AutoDual publishes every public member of the class, the IAppServer methods included, on a
    /// dual interface, and COM clients create the object through this ProgId.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCtanoBD.KNmCtano")]
    [Guid("EFB0A446-BBCE-4989-BA1D-C3AFC5D8ED26")]
    public class KNmCtano : IKNmCtano, IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced as a whole by Set_Appserver, which aborts the old channel.
        /// </summary>
        private IKNmCtanoWCF com;

        //Manejo de estado
        private Object g_data_in;
        private Object g_data_out;
        /// <summary>
        /// Error text of the login that InicializaServer sends again, used as the message of the
        /// COMException it throws when that login fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, kept so InicializaServer can build
        /// an equivalent channel without the caller.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Inactivity text appended to the exception type name when the connection is lost or times
        /// out, so the COM caller is told to log in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region APPSERVER
        /// <summary>
        /// A lost connection or timeout rebuilds the channel with a fresh login, but the delta is not
        /// applied again, since the first attempt may have reached the server; the caller is told
        /// instead.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM side gets DBNull instead
                // of a null reference.
                return ret == null ? DBNull.Value : ret;
            }
            catch (FaultException e)
            {
                // This clause must stay above the CommunicationException one: FaultException
                // derives from CommunicationException, so a server-side fault would otherwise be
                // handled as a lost connection. Only the fault's own message is passed on.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // If the re-login fails, InicializaServer throws its own COMException carrying the
                // login error text. The caller sees the inactivity message below only when the
                // re-login succeeds.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Fetches records after making the arguments fit the service contract. A lost connection
        /// or a timeout rebuilds the session and repeats the call once.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            // When COM passes no command text, the service receives an empty string rather than
            // null.
            if (CommandText == null)
                CommandText = "";

            // Params always reaches the service as an array: DBNull becomes {""}, a scalar such as
            // 5 becomes {5}, and an object[] such as {1, "A"} is passed unchanged.
            if (Params is DBNull)
                Params = "";
            object[] Par;
            if (Params is object[] && !(Params is DBNull))
                Par = (object[])Params;
            else
            {
                Par = new object[1];
                Par[0] = Params;
            }

            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);
                // Whatever the service returns through Par is not copied back; the caller's Params
                // is reset to an empty string.
                Params = "";
                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                // A second failure here is thrown from inside a catch block, so the clauses below
                // do not handle it. It leaves the method as the raw WCF exception, not as a
                // COMException.
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs outside the try, so any other type
        /// escapes as an InvalidCastException rather than a COMException. DBNull is sent as {""}.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] Par;
            if (!(Data is DBNull))
                Par = (object[])Data;
            else
            {
                Par = new object[1];
                Par[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Par);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection rebuilds the session and retries once, while a timeout below
                // is reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Par);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a lost connection, and a
        /// plain COMException on timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_GetProviderNames.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_GetProviderNames.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Nothing here reconnects or retries. A lost connection reaches the caller with its WCF
        /// message only, without the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }
        #endregion APPSERVER        

        /// <summary>
        /// Logs in over the current channel and returns the service's result code. A connection
        /// failure or timeout caught here is also reported as 1. This method never calls
        /// InicializaServer, so the reconnect path cannot recurse through it.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            Object[] pDataIN,
                pDataOUT;

            try
            {
                // Saved before the cast so that InicializaServer later sends exactly what the
                // caller passed; reconnects depend on this assignment.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last clause turns into
                // a COMException.
                pDataIN = (object[])p_data_in;

                int lint_result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return lint_result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection problems are not thrown here: the caller gets 1, a failed login, with
                // the message in p_txtError, and InicializaServer raises that text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}, and any other value must be an object[]. The cast sits outside
        /// the try, so a wrong type escapes unwrapped.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] pArrParam;
            if (pDataIN is DBNull)
            {
                pArrParam = new Object[1];
                pArrParam[0] = "";
            }
            else
            {
                pArrParam = (Object[])pDataIN;
            }

            try
            {
                Object[] pArrResult;
                int lint_result = com.Generic(pArrParam, out pArrResult);
                pDataOUT = pArrResult;
                return lint_result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here: connection loss and timeout both throw with the inactivity
                // text, and com is left as it is.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// From here on the messages put two spaces between the type name and the text, as in
        /// "System.TimeoutException" followed by two spaces and Message. None of these methods
        /// reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument surfaces as a COMException
                // naming System.InvalidCastException.
                object[] vararrPrograma = (object[])pArrPrograma;
                object[] vardataOUT;
                com.BuscarPathProgramaArreglo(vararrPrograma, pStParams, pStTipUsua, pStCodUsua, out vardataOUT);
                pDataOUT = vardataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As above, a non-array input becomes a COMException.
                object[] vardataIN = (object[])pDataIN;
                return com.GenerarRMT(vardataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vardataIN = (object[])pDataIN;
                com.AsignaEmpresa(vardataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// A lost connection or timeout causes one reconnect and a re-login, but the SQL is not run
        /// again, since the first attempt may have reached the server; the caller is told instead.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            object[] vardataIN;
            object[] vardataOUT;
            int rsp;
            try
            {
                vardataIN = (object[])pDataIN;
                rsp = com.EjecutarSQL(vardataIN, out vardataOUT, out pStError);
                pDataOUT = vardataOUT;
                return rsp;                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // If the re-login inside InicializaServer fails, its COMException with the login
                // error replaces this one.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region MID request Response

        /// <summary>
        /// Rebuilds the session by creating a new channel from the saved endpoint values and then
        /// sending the saved login input again. Both must come from earlier Set_Appserver and
        /// ProgramLogin calls. A result of 1 becomes a COMException with the login error text. This
        /// also covers a service that is still unreachable, since ProgramLogin reports that as 1.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #endregion MID request Response
        #region Developer Request

        /// <summary>
        /// Stores the endpoint values for later reconnects and then replaces the channel. The cast
        /// to IClientChannel relies on the channel object also implementing it.
        /// </summary>
        public void Set_Appserver(String valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort is used rather than Close because it returns at once and works even on a
            // faulted channel, where Close would throw.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmCtanoWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Closes the channel normally unless it is faulted; Close would throw in that state, so
        /// Abort is used instead. Before any Set_Appserver call this does nothing.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State != CommunicationState.Faulted)
                    ((IClientChannel)com).Close();
                else
                    ((IClientChannel)com).Abort();
        }
        #endregion
    }
}
