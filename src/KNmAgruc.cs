/*
 * Bridges COM clients to a session-based WCF service. Each IAppServer provider call and each
 * custom call is forwarded over one channel, and WCF errors come back as COMException.
 * Set_Appserver must run first, because it creates the channel and stores the endpoint values;
 * ProgramLogin then records its input. InicializaServer uses that shared state to reconnect,
 * rebuilding the channel and replaying the last login. After a CommunicationException, every
 * IAppServer method except AS_Execute, plus EjecutarSQL, reconnects and resends once, while the
 * other methods only report the error; server faults are not retried by any method.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmAgrucBD
{
    /// <summary>
    /// AutoDual exposes the class's public members to COM through a dual interface, and the ProgId
    /// is the name late-binding COM clients use to create the object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), Guid("A6142D63-2243-4208-B65D-F78550FF29E8"), ProgId("KNmAgrucBD.KNmAgruc")]
    public class KNmAgruc : IKNmAgruc, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before that throws
        /// NullReferenceException inside the try, which the final catch turns into a COMException
        /// prefixed with that type name.
        /// </summary>
        private KNmAgrucBD.ServiceReference.IAppServerWcf com = null;
        /// <summary>
        /// The last input given to ProgramLogin. InicializaServer replays it on every reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the replayed login's output during a reconnect. Only g_Txterror is read
        /// afterwards, as the message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept by Set_Appserver, so that InicializaServer can rebuild the channel
        /// without the caller supplying them again.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Inactivity text, appended to the exception's type name. The IAppServer methods and
        /// Generic use no separator, for example "System.TimeoutExceptionEl tiempo...", while
        /// BuscarFechaServidor and the methods after it insert two spaces.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmAgruc()
        {
        }
        /// <summary>
        /// The order matters: Set_Appserver first aborts the old channel and opens a new one, then
        /// the stored login is sent on that new channel, before the caller goes on to resend its
        /// own request.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_valueA, this.g_valueB);
            // Only 1 counts as failure. ProgramLogin returns 0 when the link fails or times out,
            // so a re-login that cannot reach the server returns normally here, and the caller's
            // resend then meets its own exception.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
            }
        }

        #region IAppServer Members

        /// <summary>
        /// On a link failure, the call reconnects once and replays the same delta. A second failure
        /// inside the catch block is not caught again here and propagates to the caller unchanged.
        /// On a timeout the server may already have applied the delta, so the call reconnects but
        /// reports the timeout instead of replaying it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {

                object vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is replaced with DBNull.Value, so the COM caller receives a Null
                // variant rather than Empty.
                if (vRetorno == null)
                {
                    return DBNull.Value;
                }

                return vRetorno;

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                // FaultException derives from CommunicationException, so catching it first keeps
                // server-side faults from triggering a reconnect and replay. The server's message
                // is passed on without a type-name prefix.
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The resend runs inside the catch block, so if it fails, that exception leaves
                // the method unwrapped rather than as a COMException.
                object vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (vRetorno == null)
                {
                    return DBNull.Value;
                }

                return vRetorno;
            }
            catch (System.TimeoutException NmExcepcion)
            {
                InicializaServer();
                // The channel is rebuilt before the error is reported, so the caller's next call
                // goes out on a fresh, logged-in channel.
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (Exception NmExcepcion)
            {
                // Any other exception becomes a COMException whose message is the type name
                // directly followed by the original message.
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // The parameters are normalised before the try block, so the same values are used for
            // the first attempt and for any resend.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A COM Null in Params becomes "". Since "" is not an object[], it is then wrapped,
            // giving a one-element array [""].
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] vArray;

            // An existing array is passed as it is. Any other value, for example an int 5, is
            // wrapped as [5], because the WCF contract takes object[].
            if (Params is object[])
            {
                vArray = (object[])Params;
            }
            else
            {
                vArray = new object[1];
                vArray[0] = Params;
            }

            try
            {
                // vArray is passed by ref, but whatever the service puts back into it is never
                // copied to Params.
                object vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vArray, ref OwnerData);

                // After success the caller's Params is overwritten with "", so no parameter values
                // come back to the COM side through it.
                Params = "";
                return vRetorno;


            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {

                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);


            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vArray, ref OwnerData);

                Params = "";
                return vRetorno;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the read. A
                // failure of that repeat leaves the method unwrapped.
                InicializaServer();
                object vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vArray, ref OwnerData);

                Params = "";
                return vRetorno;
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] vArray;
            // Any value other than DBNull is cast directly. A non-array value throws
            // InvalidCastException outside the try, so it reaches the COM caller unwrapped, while
            // null passes through as a null array.
            if (!(Data is DBNull))
            {
                vArray = (object[])Data;
            }
            else
            {
                // A COM Null is sent as the one-element array [""].
                vArray = new object[1];
                vArray[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, vArray);

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A link failure reconnects and resends once. A timeout is reported without
                // reconnecting, so the existing channel is kept.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vArray);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern: faults are reported, link failures reconnect and resend once,
        /// and timeouts are only reported.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref to the service. On a resend after a link failure, the
                // caller's current OwnerData value is sent again.
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are forwarded unchanged, without the DBNull normalisation
                // that AS_GetRecords and AS_DataRequest apply.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }
        }

        /// <summary>
        /// Errors are only reported here; no exception type reconnects or resends.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                // The channel is left as it is. If it is faulted, the next call through a
                // reconnecting method gets a CommunicationObjectFaultedException, which is a
                // CommunicationException, so that method rebuilds the channel.
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }
        }
        #endregion

        #region Método para la referencia WCF.
        /// <summary>
        /// Also stores both values so that InicializaServer can rebuild the channel with them
        /// later. Any previous channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // The values are stored before the channel is built, so even if building it throws, a
            // later InicializaServer still uses these values.
            this.g_valueA = valueA;
            this.g_valueB = valueB;

            // Abort ends the old channel immediately, without the graceful close handshake, and
            // works even when the channel is faulted.
            if (this.com != null)
            {
                ((System.ServiceModel.IClientChannel)this.com).Abort();
            }

            // Only the wrapper's Channel is kept; the wrapper object itself is not kept once this
            // method returns.
            KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerWcf> serviceWrapper = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerWcf>(valueA, valueB);
            this.com = serviceWrapper.Channel;
        }
        #endregion



        #region Métodos Propios

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            int vRetorno;

            try
            {

                // The input is saved before the cast and the call, so InicializaServer replays it
                // even when this login failed or its input was not an array.
                g_data_in = p_data_in;

                // A non-array input throws InvalidCastException, which the last catch turns into a
                // COMException.
                object[] vData = (object[])p_data_in;
                object[] vData_out = null;

                vRetorno = com.ProgramLogin(vData, out vData_out, out p_txtError);

                p_data_out = vData_out;
                return vRetorno;

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                // Link failures and timeouts do not throw. They return 0, with p_data_out set to a
                // boxed 0 and the exception text in p_txtError; this is why InicializaServer does
                // not stop when the server is unreachable.
                p_data_out = 0;
                p_txtError = NmExcepcion.Message;

                return 0;
            }
            catch (System.TimeoutException NmExcepcion)
            {
                p_data_out = 0;
                p_txtError = NmExcepcion.Message;

                return 0;
            }
            catch (Exception NmExcepcion)
            {
                // Unlike the catch-all blocks in the other methods, this one reports only the
                // message, with no type-name prefix.
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] pArray;
            // COM Null is sent as [""]; any other value is cast outside the try, so a non-array
            // value surfaces as an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                pArray = new object[1];
                pArray[0] = "";
            }
            else
            {
                pArray = (object[])pDataIN;
            }

            try
            {
                object[] vDataOUT;

                int vRetorno = com.Generic(pArray, out vDataOUT);

                pDataOUT = vDataOUT;

                return vRetorno;

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                // Link failures are reported with the inactivity text instead of causing a
                // reconnect, so the caller has to set up the channel and log in again.
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + NmExcepcion.Message);
            }

        }

        /// <summary>
        /// No reconnect happens on any error, and every message except a server fault has the type
        /// name, two spaces, then the text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + NmExcepcion.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The code is forwarded as it is, and the method has no return value; errors are
                // only reported.
                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + NmExcepcion.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                // The cast happens inside the try, so a non-array argument comes back as a
                // COMException with the InvalidCastException type name.
                object[] vArrPrograma = (object[])pArrPrograma;
                object[] vDataOUT;

                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vDataOUT);

                pDataOUT = vDataOUT;

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + NmExcepcion.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // As in AsignaEmpresa and EjecutarSQL, the cast sits inside the try, so bad input
                // is wrapped like any other error.
                object[] pArray = (object[])pDataIN;

                return com.GenerarRMT(pArray);

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + NmExcepcion.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {

                object[] pArray = (object[])pDataIN;

                // Link failures and timeouts are reported with the inactivity text and leave the
                // channel as it is.
                com.AsignaEmpresa(pArray);

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + NmExcepcion.Message);
            }

        }

        /// <summary>
        /// This is the only custom method that reconnects on both link failures and timeouts. Only a
        /// link failure replays the statement: after a timeout the server may already have run it,
        /// so the timeout is reported. The input is cast again for the retry because the first
        /// cast's local variable is out of scope in the catch block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast sits inside the try, so a non-array input reaches the final catch.
                // There it is wrapped as "System.InvalidCastException  " followed by the message.
                object[] vArray = (object[])pDataIN;
                object[] vDataOUT;

                int vRetorno = com.EjecutarSQL(vArray, out vDataOUT, out pStError);

                pDataOUT = vDataOUT;
                return vRetorno;

            }
            catch (System.ServiceModel.FaultException NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the replayed login returns 1, InicializaServer throws a COMException from
                // this catch block, and the statement is not resent.
                InicializaServer();

                object[] vArray = (object[])pDataIN;
                object[] vDataOUT;
                int vRetorno = com.EjecutarSQL(vArray, out vDataOUT, out pStError);
                pDataOUT = vDataOUT;
                return vRetorno;
            }
            catch (System.TimeoutException NmExcepcion)
            {
                InicializaServer();
                // Rebuilding the channel here means the caller's next call runs on a fresh,
                // logged-in session.
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + Message);
            }
            catch (Exception NmExcepcion)
            {
                throw new System.Runtime.InteropServices.COMException(NmExcepcion.GetType().FullName + "  " + NmExcepcion.Message);
            }


        }


        #endregion
        #region Eventos del cliente WCF
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Does nothing when Set_Appserver never ran and the channel is still null.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {

                // A faulted channel is aborted because Close on a faulted channel throws
                // CommunicationObjectFaultedException; any other state is closed gracefully.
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

        #endregion
    }
}
