/*
 * Exposes a session-based WCF service to COM clients: each service method forwards its arguments
 * to the channel held in com and turns WCF failures into COMException. Set_Appserver must run
 * first, since it builds that channel from its two values, and ProgramLogin records its input.
 * InicializaServer replays both from the stored fields to open a fresh session after a channel
 * fails. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams,
 * AS_RowRequest and EjecutarSQL reconnect and repeat the call once on a CommunicationException,
 * while the other methods only report it. Dispose closes or aborts whichever channel is current.
 */
using ValreviaDiscovery;
using KSoMasimBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Security.Permissions;

namespace KSoMasimBD
{
    /// <summary>
    /// AutoDual generates a class interface holding every public member, so the IAppServer methods
    /// are reachable from early- and late-bound COM clients as well as the IKSoMasim ones. The
    /// ProgId is the name those clients create the object by.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C06A5D08-32C5-447C-8533-FA59FB08E7D8")]
    [ProgId("KSoMasimBD.KSoMasim")]
    public class KSoMasim : IKSoMasim, IAppServer, IDisposable
    {
        /// <summary>
        /// Current service channel, null until Set_Appserver runs. Set_Appserver and Dispose cast
        /// it to IClientChannel, so whatever object is stored here must also implement that
        /// interface.
        /// </summary>
        IKSoMasimWCF com;
        /// <summary>
        /// Input of the latest ProgramLogin call, kept so InicializaServer can log in again with
        /// the same arguments after reconnecting.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror only receive the outputs of the login replayed by
        /// InicializaServer. g_Txterror becomes the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two Set_Appserver values, stored so a reconnect rebuilds the channel with the same
        /// settings.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// User-facing text, saying the inactivity time was exceeded and asking the user to log in
        /// again. It is appended to the exception type name when a call fails by communication
        /// error or timeout.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; no channel
        /// exists until the caller invokes Set_Appserver.
        /// </summary>
        public KSoMasim()
        {

        }

        /// <summary>
        /// Rebuilds the session: it creates a new channel from the stored Set_Appserver values,
        /// then sends the stored login input again. It only throws when the replayed login returns
        /// 1. Because ProgramLogin turns communication errors and timeouts into a return of 0, an
        /// unreachable server passes through here silently, and it is the caller's retry that fails
        /// then.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Values are stored before the channel is built so a later reconnect reuses them. The
        /// replacement is obtained before the old channel is aborted, so if building it throws, com
        /// still holds the previous channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The channel it replaces is aborted, as it may be faulted.
            IKSoMasimWCF previous = com;
            com = new ServiceWrapper<IKSoMasimWCF>(valueA, valueB).Channel;
            if (previous != null)
                ((IClientChannel)previous).Abort();
        }

        /// <summary>
        /// On a communication error this method reconnects and retries once. A failure in the retry
        /// leaves the catch block unwrapped, so it reaches COM as the raw WCF exception. On a
        /// timeout it reconnects and throws without sending the delta again, as the server may
        /// already have applied it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object results;
            try
            {
                
                results = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a Null variant
                // instead of the Empty variant a null reference would give.
                if (results == null)
                    return System.DBNull.Value;
                return results;
            }
            catch (FaultException e)
            {
                // A FaultException carries an error sent back by the service, so only its message
                // is forwarded, without the type name the other handlers prepend.
                throw new COMException(e.Message);
            }
            catch (CommunicationException) //Si no puedes acceder al servidor llama el inicio de nuevo
            {
                InicializaServer();
                // The retry sends the same Delta over the rebuilt channel; ErrorCount and
                // OwnerData are assigned by this second call.
                results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (results == null)
                    return System.DBNull.Value;
                return results;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                // The type name and Message are joined without a separator, giving text such as
                // "System.TimeoutExceptionEl tiempo de inactividad...".
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Normalises the COM arguments before forwarding: a null CommandText becomes an empty
        /// string, and Params ends up as an object array in every case. For example, Params =
        /// DBNull becomes "" and then the one-element array { "" }, while an array passed in is
        /// forwarded unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";
            object[] vParams;
            // A COM array of variants arrives here already marshalled as object[], so it is passed
            // on without wrapping.
            if (Params is object[])//Si los params vienen en un arreglo no realiza la conversión
                vParams = (object[])Params;
            else
            {    //Si provienen de visual explorer (Papel Pobre) hay que convertirlos a arreglo de objetos
                // A single non-array value, including the "" substituted for DBNull, is wrapped as
                // the only element.
                vParams = new object[1];
                vParams[0] = Params;
            }
            object results;
            try
            {
                // Any array the service returns through vParams is not copied back: after a
                // successful call the caller's Params is overwritten with an empty string instead.
                results = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";  /*Se setea a vacío para que el Papel Pobre no lo siga enviando, sino envia forever el mismo*/
                return results;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException) //Si no puedes acceder al servidor llama el inicio de nuevo
            {
                InicializaServer();
                results = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";  /*Se setea a vacío para que el Papel Pobre no lo siga enviando, sino envia forever el mismo*/
                return results;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the read
                // once. A second failure in either retry escapes the catch block as the raw WCF
                // exception.
                InicializaServer();
                results = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";  /*Se setea a vacío para que el Papel Pobre no lo siga enviando, sino envia forever el mismo*/
                return results;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array, and DBNull becomes { "" }. Because the cast sits
        /// before the try block, an InvalidCastException from any other value reaches COM without
        /// conversion to COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vArgumento;
            if (!(Data is System.DBNull))
                vArgumento = (object[])Data;
            else
            {
                vArgumento = new object[1];
                vArgumento[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, vArgumento);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException) //Si no puedes acceder al servidor llama el inicio de nuevo
            {
                // Reconnects and repeats the request once. Timeouts are neither retried nor
                // followed by a reconnect here, unlike in AS_ApplyUpdates.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, vArgumento);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a communication error, and a
        /// timeout reported with Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException) //Si no puedes acceder al servidor llama el inicio de nuevo
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// OwnerData goes to the service by reference, so whatever the service sends back replaces
        /// the caller's value, on the retried call as well.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException) //Si no puedes acceder al servidor llama el inicio de nuevo
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Row is forwarded without any DBNull or array conversion, unlike the Data argument of
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException) //Si no puedes acceder al servidor llama el inicio de nuevo
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication error here is not retried. It is converted
        /// with its message only, and Params and OwnerData come back as the service sets them.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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

        /// <summary>
        /// The input is stored before the cast and the call, so g_data_in holds it for
        /// InicializaServer even when this login fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input makes this cast throw InvalidCastException, which the last
                // handler converts to a COMException with the message only.
                object[] pArgumento = (object[])p_data_in;
                object[] pArrOut;
                int resultado = this.com.ProgramLogin(pArgumento, out pArrOut, out p_txtError);
                p_data_out = pArrOut;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)//Si no puedes acceder al servidor retorna error
            {
                // Communication errors and timeouts are returned, not thrown: the result is 0,
                // p_data_out is the boxed integer 0 and p_txtError holds the WCF message.
                // InicializaServer treats only 1 as failure, so it proceeds after such a result.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input is replaced by { "" } before the try. Any other value must be an object
        /// array, since the cast also sits outside the handlers.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrIN;
            if (pDataIN is System.DBNull)
            {
                arrIN = new object[1];
                arrIN[0] = "";
            }
            else
                arrIN = (object[])pDataIN;
            try
            {
                object[] arrOut;
                int intReturn = this.com.Generic(arrIN, out arrOut);
                pDataOUT = arrOut;
                return intReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here: both communication errors and timeouts become the type name
                // followed directly by Message.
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
        /// These handlers put two spaces between type name and text, giving
        /// "System.TimeoutException  El tiempo de..."; this method never reconnects.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns nothing, so a service failure reaches the caller only as a COMException, with no
        /// reconnect attempt.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// The cast to object[] is inside the try, so a non-array pArrPrograma surfaces as
        /// "System.InvalidCastException  " followed by the cast's message.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrOut;
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrOut);
                pDataOUT = arrOut;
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
        /// The service's integer is returned unchanged. pDataIN must be an object array, so a
        /// DBNull argument, which Generic accepts, fails the cast here.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return this.com.GenerarRMT((object[])pDataIN);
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
        /// As in GenerarRMT, there is no DBNull substitution and no reconnect; only the exception
        /// text is adapted.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[])pDataIN);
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
        /// Retries once after reconnecting on a communication error, so the SQL may be sent to the
        /// server twice if the first call reached it before the failure. On a timeout it reconnects
        /// and throws without sending the SQL again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrOut;
                int iRetorno = this.com.EjecutarSQL((object[])pDataIN, out arrOut, out pStError);
                pDataOUT = arrOut;
                return iRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)//Si no puedes acceder al servidor llama el inicio de nuevo
            {
                InicializaServer();
                object[] arrOut;
                // The retry casts the same pDataIN again on the rebuilt channel; pDataOUT and
                // pStError come only from this second call.
                int iRetorno = this.com.EjecutarSQL((object[])pDataIN, out arrOut, out pStError);
                pDataOUT = arrOut;
                return iRetorno;
            }
            catch (TimeoutException e)
            {
                // InicializaServer may itself throw a COMException carrying the failed login's
                // text, which then reaches the caller in place of the timeout message.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pDataIn is cast to object[] inside the try; the integer result and pstError come
        /// straight from the service, and nothing is retried.
        /// </summary>
        public int EjecutarConsulta(string pStSql, object pDataIn, int pI, out string pstError)
        {
            try
            {
                return this.com.EjecutarConsulta(pStSql, (object[])pDataIn, pI, out pstError);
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

        public int EnviarCorreo(object pDataIn, out object pDataOut, out string pstError)
        {
            try
            {
                object[] arrOut;
                // Not retried after a communication error; pDataOut and pstError are only set when
                // the service call returns.
                int regValor = this.com.EnviarCorreo((object[])pDataIn, out arrOut, out pstError);
                pDataOut = arrOut;
                return regValor;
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

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Only the current channel is released, because Set_Appserver aborted earlier ones as it
        /// replaced them. com keeps referring to the closed channel afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel cannot be closed gracefully, since Close would throw, so it is
                // aborted directly.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                {
                    // Close fails if the server has been lost meanwhile; the channel is then aborted.
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                    catch (TimeoutException)
                    {
                        channel.Abort();
                    }
                }
            }
        }   
    }
}
