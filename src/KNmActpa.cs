/*
 * Forwards calls from a COM client to a WCF service and turns the service's exceptions into
 * COMException. Set_Appserver builds the channel in com from two strings and keeps those strings.
 * ProgramLogin keeps its input so that InicializaServer can rebuild the channel and replay the
 * login after a connection loss. Each method converts its variant arguments to object arrays,
 * calls the matching channel operation and maps failures to COMException or an error code.
 * Set_Appserver must run before any other call, and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;

using KNmActpaBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

using System.ServiceModel.Description;

namespace KNmActpaBD
{
    /// <summary>
    /// Interface that COM clients see for the operations outside the provider set. The fixed Guid
    /// gives it the same identity in every registration.
    /// </summary>
    [ComVisible(true)]
    [Guid("40C1F061-2CA7-4EE2-822E-19DB461AABFA")]
    public interface IKNmActpa
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// InicializaServer treats a return of 1 from this method as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual makes the class interface usable by both early-bound and late-bound COM clients.
    /// The ProgId lets a client create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("11E7495B-214B-4D7C-9251-D5D5131EF3E2"), ComVisible(true)]
    [ProgId("KNmActpaBD.KNmActpa")]
    public class KNmActpa : IKNmActpa, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Every call goes through this channel. It is null until Set_Appserver runs and is
        /// replaced by each later Set_Appserver or reconnect. It is cast to IClientChannel for
        /// Abort, Close and State, so the channel object must implement that interface.
        /// </summary>
        private IKNmActpaWCF com;
        /// <summary>
        /// Text added after the exception type name when a call times out and, in several methods,
        /// when communication fails.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login input and results. InicializaServer replays g_data_in so that a rebuilt
        /// channel logs in again with the same data.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection strings from the last Set_Appserver, used again to rebuild the channel after
        /// a communication failure.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Leaves com null. A call made before Set_Appserver hits a NullReferenceException, and
        /// most methods turn it into a COMException in their last catch.
        /// </summary>
        public KNmActpa()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again, so that a caller can repeat its failed request
        /// once.
        /// </summary>
        private void InicializaServer()
        {
            // The channel is rebuilt before the login because the old one may be faulted, and the
            // contract requires a session, which the new channel must open.
            Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin reports a lost connection as 1 rather than throwing, so this check also
            // covers a reconnect that cannot reach the server. InicializaServer runs inside catch
            // blocks, so this COMException goes straight to the COM caller.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort drops the old channel without a close exchange. Close would throw if that
            // channel were faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmActpaWCF>(valueA, valueB).Channel;
        }

        #region Midas.IAppServer Members


        /// <summary>
        /// Sends a delta to the service. After a communication failure it reconnects and sends the
        /// same delta once more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName,
                                      [MarshalAs(UnmanagedType.Struct)] object Delta, int MaxErrors,
                                      out int ErrorCount, ref object OwnerData)
        {
            object res;

            // FaultException derives from CommunicationException, so its catch must come first. If
            // the two were swapped, service faults would cause reconnects and repeated updates.
            try
            {
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a null variant
                // rather than an empty one.
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs once and outside any try. An exception from it reaches the COM
                // caller unchanged, not as a COMException.
                InicializaServer();
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (System.TimeoutException e)
            {
                // No separator is placed between the type name and Message here. The methods from
                // BuscarFechaServidor onward put two spaces between them.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records. It retries after a reconnect for both communication failures and
        /// timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                                    string CommandText,
                                    [MarshalAs(UnmanagedType.Struct)] ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // The service takes an object array, so a scalar is wrapped in a one-element array.
            // For example, Params = 5 is sent as {5}, and DBNull is sent as {""}.
            if (Params is DBNull)
                Params = "";

            object[] par;
            if (Params is object[])
                par = (object[])Params;
            else
            {
                par = new object[1];
                par[0] = Params;
            }

            object res;
            try
            {
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref par, ref OwnerData);
                // The caller's Params is always set back to an empty string, so whatever the
                // service returned in par is not passed on.
                Params = "";
                return res;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref par, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other provider methods, a timeout here also triggers a reconnect and
                // a second request.
                InicializaServer();
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref par, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Sends a data request to the service and retries once after a communication failure.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] par;
            // DBNull becomes {""}. Any other value is cast to object[] before the try, so a
            // non-array reaches the caller as an InvalidCastException, not a COMException.
            if (Data is DBNull)
            {
                par = new object[1];
                par[0] = "";
            }
            else
                par = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, par);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, par);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the pattern that AS_GetParams and AS_RowRequest also use: a fault keeps its
        /// message, a communication failure causes one reconnect and one retry, and a timeout is
        /// reported with Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName,
                                    [MarshalAs(UnmanagedType.Struct)] object Row,
                                    int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Params and OwnerData are passed as given, with no DBNull or array handling. A
        /// communication failure is reported with its own message and does not cause a reconnect.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText,
                               [MarshalAs(UnmanagedType.Struct)] ref object Params,
                               [MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Logs in and keeps the input for reconnects. A lost connection or timeout is returned as
        /// 1 with the error text instead of being thrown.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so a later reconnect replays this data even
                // if this login fails.
                this.g_data_in = p_data_in;

                // The cast is inside the try, so a non-array input ends in the last catch as a
                // COMException. A null input is passed on as a null array.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int ret = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);

                p_data_out = pDataOUT;

                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // On failure p_data_out holds a boxed 0, not an array, so callers should check the
                // return code before using it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Runs a generic request. A communication failure is not retried and is reported as the
        /// type name followed by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pAtDatosIN;

            // DBNull becomes {""}. Any other value is cast before the try, so a non-array throws
            // InvalidCastException directly.
            if (pDataIN is DBNull)
            {
                pAtDatosIN = new object[1];
                pAtDatosIN[0] = "";
            }
            else
                pAtDatosIN = (object[])pDataIN;

            try
            {
                object[] pDataOUTWS;

                int result = com.Generic(pAtDatosIN, out pDataOUTWS);

                pDataOUT = pDataOUTWS;

                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like the methods after it up to AsignaEmpresa, this one never reconnects. Communication
        /// failures and timeouts both become a COMException carrying Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported through the last
                // catch with its type name.
                object[] pArrPrograma_ = (object[])pArrPrograma;

                object[] pAtDatosOut;
                com.BuscarPathProgramaArreglo(pArrPrograma_, pStParams, pStTipUsua, pStCodUsua, out pAtDatosOut);

                pDataOUT = pAtDatosOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pAtDatosIN = (object[])pDataIN;
                return com.GenerarRMT(pAtDatosIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pAtDatosIN = (object[])pDataIN;
                com.AsignaEmpresa(pAtDatosIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a request through EjecutarSQL. It reconnects and retries once on a communication
        /// failure, but a timeout is only reported.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pAtDatosIN = (object[])pDataIN;

                object[] pAtDatosOut;
                int result = com.EjecutarSQL(pAtDatosIN, out pAtDatosOut, out pStError);

                pDataOUT = pAtDatosOut;

                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                // The input is cast again because the locals from the try block are out of scope
                // in the catch.
                object[] pAtDatosIN = (object[])pDataIN;
                object[] pAtDatosOut;
                int result = com.EjecutarSQL(pAtDatosIN, out pAtDatosOut, out pStError);

                pDataOUT = pAtDatosOut;

                return result;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A communication failure or timeout returns 0, with pDataOut set to a boxed 0 and
        /// pStError holding the message. Unlike ProgramLogin, it does not return 1 in this case.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pAtDatosIN = (object[])pDataIn;
                object[] pAtDatosOut;
                int result = com.Procesar(pAtDatosIN, out pAtDatosOut, out pStError);

                pDataOut = pAtDatosOut;
                
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            
        }

        /// <summary>
        /// Queries the service through Progreso. A communication failure or a timeout leads to a
        /// reconnect and one unguarded retry.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pAtDatosIN = (object[])pDataIn;
                object[] pAtDatosOut;
                int result = com.Progreso(pAtDatosIN, out pAtDatosOut, out pStError);

                pDataOut = pAtDatosOut;

                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] pAtDatosIN = (object[])pDataIn;
                object[] pAtDatosOut;
                int result = com.Progreso(pAtDatosIN, out pAtDatosOut, out pStError);

                pDataOut = pAtDatosOut;

                return result;
            }
            catch (System.TimeoutException)
            {
                // The timeout path repeats the communication path, so a slow server gets a new
                // channel and a repeated login before the retry.
                InicializaServer();
                object[] pAtDatosIN = (object[])pDataIn;
                object[] pAtDatosOut;
                int result = com.Progreso(pAtDatosIN, out pAtDatosOut, out pStError);

                pDataOut = pAtDatosOut;

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Releases the channel so that the service session ends. com is left set after this call.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted and any other
                // channel is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
