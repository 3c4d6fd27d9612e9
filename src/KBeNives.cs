/*
 * Exposes a COM-visible class that lets COM clients, including callers through the Midas
 * IAppServer interface, reach a WCF service through one client channel. Each method turns COM
 * variants into the object arrays the channel contract expects, calls the channel, and rethrows
 * failures as COMException so COM callers get an HRESULT with a text. Set_Appserver must run first
 * to build the channel. ProgramLogin keeps the login payload, so InicializaServer can rebuild the
 * channel, log in again and let some methods retry a call once after a communication error or an
 * early timeout. Dispose closes the channel, or aborts it if it has faulted.
 */
using Midas;
using System;
using System.Runtime.InteropServices;


namespace KBeNivesBD
{

    /// <summary>
    /// COM-visible contract with a fixed GUID; changing its signatures or the order of its members
    /// changes what already registered COM clients bind to.
    /// </summary>
    [ComVisible(true)]
    [Guid("8D1E8BB8-45D9-4AED-820E-EC08E7A0A3F4")]
    public interface IKBeNives
    {
        /// <summary>
        /// Must be called before any other member, because every other member uses the channel it
        /// creates.
        /// </summary>
        void Set_Appserver(string server, string port);

        //Controles de programa
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// An argument of DBNull is sent as a one-element array holding an empty string.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        /// <summary>
        /// The argument must be an object array; anything else ends in a COMException naming
        /// InvalidCastException.
        /// </summary>
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Retried once after a communication error or a timeout that came before the full
        /// operation timeout had passed.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// AutoDual exposes the class's own members to COM clients as well as the interfaces, and the
    /// ProgId lets late-bound clients create it by name.
    /// </summary>
    [ComVisible(true)]
    [Guid("608D8653-DA61-43FE-98A4-C28273CA04FC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBeNivesBD.KBeNives")]
    public class KBeNives : IKBeNives, IAppServer, IDisposable
    {
        #region Propiedades del Programa

        /// <summary>
        /// WCF channel to the service; Set_Appserver replaces it, and it is cast to IClientChannel
        /// to read OperationTimeout and to close or abort it.
        /// </summary>
        private ServiceReference.IKBeNivesWCF com;
        /// <summary>
        /// Payload of the last ProgramLogin call, kept so InicializaServer can log in again with
        /// the same data after a reconnect.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receive the output and error text of the login made by InicializaServer; only g_Txterror
        /// is read afterwards, when that login fails.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Server and port from the last Set_Appserver call, used again when the channel is
        /// rebuilt.
        /// </summary>
        private string g_server;
        private string g_port;

        /// <summary>
        /// Text added after the exception type name when a call times out or cannot reach the
        /// service, telling the user to sign in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion
        #region IMIDASCOM

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, which COM clients receive as
        /// a Null variant rather than Empty.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object aList;
            // Started before the call so the timeout handler can tell a slow reply from an early
            // failure.
            System.Diagnostics.Stopwatch espera = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                aList = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (aList == null)
                    return DBNull.Value;
                else
                    return aList;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above the next one; otherwise server-side faults would trigger a reconnect and a
                // resend of the delta.
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again and sends the delta once more; an exception
                // from this retry leaves the catch block as-is, not wrapped in COMException.
                InicializaServer();
                aList = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (aList == null)
                    return DBNull.Value;
                else
                    return aList;
            }
            catch (TimeoutException exc)
            {
                // Si se espero la respuesta todo el tiempo de la operacion, el servidor pudo aplicar el delta: no se envia otra vez
                if (espera.Elapsed >= ((System.ServiceModel.IClientChannel)this.com).OperationTimeout)
                    throw new COMException(exc.GetType().FullName + this.Message);
                // Reached only when the timeout came before OperationTimeout had elapsed; with a
                // 60 s timeout, a failure after 5 s is retried, and one after 60 s is reported.
                InicializaServer();
                aList = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (aList == null)
                    return DBNull.Value;
                else
                    return aList;
            }
            catch (Exception exc)
            {
                // Any other exception, including a null channel before Set_Appserver, becomes a
                // COMException whose text starts with the exception type name.
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Normalizes CommandText and Params because the contract needs a non-null string and an
        /// object array passed by reference.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            //Midas DC provider will check for null string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // midas dc provider will check for null
            if (Params is System.DBNull)
            {
                // DBNull becomes an empty string, which is then wrapped below as a one-element
                // array.
                Params = "";
            }


            object[] oArrParams;
            // Example: Params of 5 is sent as new object[] { 5 }; an object array is sent
            // unchanged.
            if (Params is object[])
            {
                oArrParams = ((object[])(Params));
            }
            else
            {
                oArrParams = new object[1];
                oArrParams[0] = Params;
            }
            object oDataReturned;

            try
            {
                oDataReturned = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oArrParams, ref OwnerData);
                // The caller always gets an empty string back in Params; the array returned by the
                // service in oArrParams is not copied back.
                Params = "";
                return oDataReturned;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                oDataReturned = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oArrParams, ref OwnerData);
                Params = "";
                return oDataReturned;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here is retried without checking how long the
                // call took.
                InicializaServer();
                oDataReturned = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oArrParams, ref OwnerData);
                Params = "";
                return oDataReturned;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array; DBNull is sent as a one-element array holding an
        /// empty string.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] oArrParams;
            if (!(Data is DBNull))
            {
                oArrParams = ((object[])(Data));
            }
            else
            {
                oArrParams = new object[1];
                oArrParams[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, oArrParams);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Retried once after reconnecting; an exception from the retry is not wrapped.
                return this.com.AS_DataRequest(ProviderName, oArrParams);
            }
            catch (TimeoutException exc)
            {
                // Timeouts are not retried here; the caller gets the inactivity message.
                throw new COMException(exc.GetType().FullName + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's provider names as received; only communication errors are retried
        /// after reconnecting.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_GetProviderNames; OwnerData is passed through by reference, so the
        /// service's value reaches the caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_GetParams, forwarding the row and request type unchanged.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Never retried: communication errors are reported with their own message, and timeouts
        /// with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }
        #endregion


        #region Metodos de inicio de programa

        /// <summary>
        /// Rebuilds the channel from the saved server and port, then logs in with the saved
        /// payload; a login result of 1 becomes a COMException carrying the login error text.
        /// </summary>
        private void InicializaServer()
        {
            //Inicializa
            Set_Appserver(g_server, g_port);

            //Envia parametros de login
            int nRetorno = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // ProgramLogin also returns 1 when the service cannot be reached, so a failed
            // reconnect ends here as a COMException.
            if (nRetorno == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string server, string port)
        {


            g_server = server;
            g_port = port;

            // The old channel is aborted rather than closed, so a faulted or busy channel is
            // dropped at once without waiting on it.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // ServiceWrapper builds a typed channel for the given server and port.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKBeNivesWCF>(server, port).Channel;

        }




        void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        #endregion


        #region Metodos de controles de programas

        /// <summary>
        /// Sends the login payload; the payload must be an object array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed login's payload is what later
                // reconnects reuse.
                g_data_in = p_data_in;
                Object[] oArrDatosEnviar = ((object[])(p_data_in));
                object[] pOutDataOUT;

                int RETORNO;
                RETORNO = this.com.ProgramLogin(oArrDatosEnviar, out pOutDataOUT, out p_txtError);
                p_data_out = pOutDataOUT;
                return RETORNO;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);

            }
            catch (System.ServiceModel.CommunicationException cexc)
            {
                // Communication errors and timeouts return 1 with the message instead of throwing,
                // and p_data_out is set to a boxed 0, not an array.
                p_data_out = 0;
                p_txtError = cexc.Message;
                return 1;
            }
            catch (TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 1;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.Message);
            }
        }
        
        #endregion
        #region MIDAS_PROVIDERS_INTERFACES

        /// <summary>
        /// Forwards a generic request. No failure is retried; communication errors and timeouts are
        /// reported with the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] oArrDatosEnviar;
            if (pDataIN is DBNull)
            {
                oArrDatosEnviar = new object[1];
                oArrDatosEnviar[0] = "";
            }
            else
            {
                oArrDatosEnviar = ((object[])(pDataIN));
            }


            try
            {
                object[] pOutDataOUT;
                int RETORNO;
                RETORNO = this.com.Generic(oArrDatosEnviar, out pOutDataOUT);
                pDataOUT = pOutDataOUT;
                return RETORNO;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                //Excepciones del programa
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException cexc)
            {
                throw new COMException(cexc.GetType().FullName + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + this.Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }
        #endregion
        #region Procedimientos

        /// <summary>
        /// Returns the server's date and time. This method and those below separate the type name
        /// from the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {


                return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);

            }
            catch (System.ServiceModel.CommunicationException cexc)
            {
                throw new COMException(cexc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }



        }


        /// <summary>
        /// Sends the program code and returns nothing; no failure is retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {

                this.com.ActualizarSalidas(pStCodProg);
                return;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException cexc)
            {
                throw new COMException(cexc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }
        #endregion

        /// <summary>
        /// The cast is inside the try, so a non-array argument is reported as a COMException naming
        /// InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] oArrDatosEnviar;
                object[] pOutDataOUT;

                oArrDatosEnviar = ((object[])(pArrPrograma));
                this.com.BuscarPathProgramaArreglo(oArrDatosEnviar, pStParams, pStTipUsua, pStCodUsua, out pOutDataOUT);
                pDataOUT = pOutDataOUT;

                return;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException cexc)
            {
                throw new COMException(cexc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; no failure is retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] oArrDatosEnviar = ((object[])(pDataIN));
                return this.com.GenerarRMT(oArrDatosEnviar);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException cexc)
            {
                throw new COMException(cexc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends the array and returns nothing; errors are handled as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] oArrDatosEnviar = ((object[])(pDataIN));
                this.com.AsignaEmpresa(oArrDatosEnviar);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException cexc)
            {
                throw new COMException(cexc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Runs a SQL request with the same retry rules as AS_ApplyUpdates: retried after a
        /// communication error, and after a timeout only if OperationTimeout had not yet elapsed.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] oArrDatosEnviar, pOutDataOUT;
            int RETORNO;
            System.Diagnostics.Stopwatch espera = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                oArrDatosEnviar = ((object[])(pDataIN));
                RETORNO = this.com.EjecutarSQL(oArrDatosEnviar, out pOutDataOUT, out pStError);
                pDataOUT = pOutDataOUT;
                return RETORNO;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The cast is repeated because C# does not treat a variable assigned inside try as
                // definitely assigned in catch.
                oArrDatosEnviar = ((object[])(pDataIN));
                RETORNO = this.com.EjecutarSQL(oArrDatosEnviar, out pOutDataOUT, out pStError);
                pDataOUT = pOutDataOUT;
                return RETORNO;
            }
            catch (TimeoutException exc)
            {
                // Si se espero la respuesta todo el tiempo de la operacion, el servidor pudo ejecutar la sentencia: no se envia otra vez
                if (espera.Elapsed >= ((System.ServiceModel.IClientChannel)this.com).OperationTimeout)
                    throw new COMException(exc.GetType().FullName + "  " + this.Message);
                // Example: with a 30 s operation timeout, a timeout raised after 2 s reconnects
                // and resends the statement.
                this.InicializaServer();
                oArrDatosEnviar = ((object[])(pDataIN));
                RETORNO = this.com.EjecutarSQL(oArrDatosEnviar, out pOutDataOUT, out pStError);
                pDataOUT = pOutDataOUT;
                return RETORNO;
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }
        /// <summary>
        /// A faulted channel must be aborted, because Close on a faulted WCF channel throws;
        /// otherwise Close lets the channel shut down normally.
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
