/*
 * Exposes a COM object that forwards every call to a WCF channel, `com`, and turns WCF and other
 * errors into COMException for COM callers. `Set_Appserver` must run first, because it builds the
 * channel and stores the server and service names, and `com` stays null until then. `ProgramLogin`
 * keeps its input so that `InicializaServer` can later rebuild the channel and log in again with
 * the same data. Most `IAppServer` methods use that path to retry once after a
 * CommunicationException, while `AS_Execute` and the `IKSoActiv` methods report such failures
 * instead. `Dispose` releases the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KSoActivBD
{
    /// <summary>
    /// COM contract for the session-level calls. Its members map one-to-one onto operations of the
    /// WCF contract, and the COM-facing signatures use object where the service expects object[].
    /// </summary>
    [ComVisible(true)]
    [Guid("312DF524-D7D7-46A4-A5DE-11E3E278F7C4")]
    public interface IKSoActiv
    {
        void Set_Appserver(string servidor, string servicio);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// Implements both the session interface and the Midas IAppServer contract on one object, and
    /// AutoDual publishes a dual interface for the class itself.
    /// </summary>
    [ComVisible(true)]
    [Guid("6AD2E248-C452-47F8-961A-398524EDE5EC")]
    [ProgId("KSoActivBD.KSoActiv")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KSoActiv : IKSoActiv, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service, replaced by each call to Set_Appserver. Every forwarding method
        /// dereferences it, so it must be set before any of them is called.
        /// </summary>
        ServiceReference.IKSoActivWCF com;
        /// <summary>
        /// Login payload kept by ProgramLogin so that InicializaServer can repeat the same login
        /// after a communication failure.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receives the outputs of the login that InicializaServer repeats. Callers never read
        /// these values back.
        /// </summary>
        Object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Remembered by Set_Appserver so that InicializaServer can build a new channel to the same
        /// endpoint.
        /// </summary>
        string g_servidor, g_servicio;

        /// <summary>
        /// Does no work. COM activation through the ProgId needs a public parameterless
        /// constructor, so the channel is only created later by Set_Appserver.
        /// </summary>
        public KSoActiv()
        {
        }

        /// <summary>
        /// Appended to the exception type name when a call times out (and, in several methods, when
        /// communication fails), so COM users see the inactivity notice.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Recovers a session after a CommunicationException: it first builds a fresh channel from
        /// the stored server and service names, then repeats the stored login. A nonzero login
        /// result becomes a COMException carrying the server's error text, so the caller's retry
        /// does not run on a channel that has not logged in.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }

        /* IAppServer Members */


        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A null result is replaced with DBNull.Value before returning, so COM interop hands
            // the caller a Null variant instead of Empty.
            object _ret;
            // FaultException derives from CommunicationException, so it must be caught first.
            // Otherwise server-side faults would trigger a reconnect and retry instead of being
            // reported.
            try
            {
                _ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_ret == null) _ret = DBNull.Value;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries exactly once. The retry runs inside the catch block, so a
                // second failure leaves the method as the raw exception without the COMException
                // conversion.
                InicializaServer();
                _ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_ret == null) _ret = DBNull.Value;
            }
            catch (System.TimeoutException ex)
            {
                // Only this method puts two spaces between the type name and the inactivity
                // message. The other AS_ methods concatenate the two directly.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            return _ret;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM inputs before the service call. Null text becomes an empty string,
            // and a DBNull parameter becomes "" and then a one-element array. For example, Params
            // = 5 gives _ParamsArr = {5}, and an existing object[] is passed through unchanged.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] _ParamsArr;
            if (Params is object[])
                _ParamsArr = (object[])Params;
            else
            {
                _ParamsArr = new object[1];
                _ParamsArr[0] = Params;
            }
            object _ret;

            try
            {
                _ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _ParamsArr, ref OwnerData);
                // The caller's Params is overwritten with an empty string after every successful
                // call, including the retry, so any changes the service makes to the array through
                // ref are not returned to COM.
                Params = "";
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                _ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _ParamsArr, ref OwnerData);
                Params = "";
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            return _ret;
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _DataArr;
            // Any value other than DBNull must already be an object[]. DBNull is replaced with a
            // one-element array holding "", so the service never receives null.
            if (!(Data is DBNull))
                _DataArr = (object[])Data;
            else
            {
                _DataArr = new object[1];
                _DataArr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, _DataArr);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect-and-retry as the other AS_ methods. The retry's result is
                // returned directly from the catch block.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _DataArr);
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

        public object AS_GetProviderNames()
        {
            try
            {
                // Takes no input, so the call is forwarded unchanged. Recovery follows the same
                // pattern: rebuild and log in, then retry once.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref in both the first attempt and the retry, so the
                // caller sees whatever the successful call leaves in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded as received, without the DBNull normalisation that
                // AS_DataRequest performs.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Unlike the other AS_ methods, a communication failure here is reported as a
                // COMException rather than triggering a reconnect and retry.
                throw new COMException(ex.Message);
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

        #region IKSoActiv Members

        /// <summary>
        /// Stores the raw input before the cast, so the value is kept even when the cast or the
        /// call fails. The service's result code is returned unchanged, and InicializaServer treats
        /// any nonzero code as failure.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] _p_data_in = (Object[])p_data_in;
                Object[] _p_data_out;
                // A nonzero code with text in p_txtError comes from the service itself. This
                // method does not inspect the code.
                int x = com.ProgramLogin(_p_data_in, out _p_data_out, out p_txtError);
                p_data_out = _p_data_out;
                return x;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is the only case reported through the out parameters rather than as an
                // exception. It yields -1, a boxed 0 as output and the timeout text, so callers
                // must check the result code.
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out Object pDataOUT)
        {
            object[] _DataArr;
            // Applies the same DBNull-to-{""} substitution as AS_DataRequest. Any other input must
            // be an object[].
            if (!(pDataIN is DBNull))
                _DataArr = (object[])pDataIN;
            else
            {
                _DataArr = new object[1];
                _DataArr[0] = "";
            }

            try
            {
                object[] _pOUT;
                int x = com.Generic(_DataArr, out _pOUT);
                pDataOUT = _pOUT;
                return x;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A communication failure is reported with the inactivity message, the same text a
                // timeout produces, and no reconnect is attempted.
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the service's DateTime unchanged, with no conversion to local time in
                // this class.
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
                // Forwards the program code as a plain string, and any failure is reported as a
                // COMException.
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
                // The COM-side array must be an object[]. Any other type raises an
                // InvalidCastException, which the general handler turns into a COMException.
                object[] _pArrProg = (object[])pArrPrograma;
                object[] _pDataOUT;
                com.BuscarPathProgramaArreglo(_pArrProg, pStParams, pStTipUsua, pStCodUsua,
                    out _pDataOUT);
                // The service's output array is boxed into the object out parameter so COM
                // receives it as a single variant.
                pDataOUT = _pDataOUT;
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
                object[] _pIN = (object[])pDataIN;
                // Returns the service's integer code unchanged. Errors become COMException in the
                // same way as in the other session methods.
                return com.GenerarRMT(_pIN);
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
                object[] _pIN = (object[])pDataIN;
                // Passes the cast array straight to the service. A cast failure is reported like
                // any other non-WCF exception.
                com.AsignaEmpresa(_pIN);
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                object[] _pIN = (object[])pDataIN;
                object[] _pOUT;
                // Both the result code and the error text come straight from the service. Only
                // exceptions are converted here, so a failure code arrives with its text in
                // pStError.
                int x = com.EjecutarSQL(_pIN, out _pOUT, out pStError);
                pDataOUT = _pOUT;
                return x;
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

        #endregion

        /// <summary>
        /// Must be called before any other member. It records the endpoint for later reconnects and
        /// replaces the current channel with a new one for the given server and service.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;

            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKSoActivWCF>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A faulted WCF channel throws when closed, so it is aborted instead, while a healthy
        /// channel is closed gracefully. Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
