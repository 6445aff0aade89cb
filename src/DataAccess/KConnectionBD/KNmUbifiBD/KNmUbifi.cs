/*
 * Exposes a COM-visible object that forwards every call to a WCF service channel and turns channel
 * failures into COMException for the COM caller. Set_Appserver must run first, because it builds
 * the channel that every other method uses. ProgramLogin keeps its input so that InicializaServer
 * can rebuild the channel from the stored server values and log in again after a connection
 * failure. Each method converts COM variants into object arrays, calls the channel and maps
 * exceptions. A few methods reconnect and retry once. Dispose closes or aborts the channel
 * depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;

namespace KNmUbifiBD
{
    /// <summary>
    /// COM contract for the non-provider methods. The fixed GUID keeps the interface identity
    /// stable for clients that bind to it, and every method here is implemented by forwarding to
    /// the channel of the same name.
    /// </summary>
    [Guid("5090F564-256A-4879-AE5F-943A0467BC9E"),
    ComVisible(true)]
    public interface IKNmUbifi
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }


    /// <summary>
    /// AutoDual exposes all public members through an automatically generated class interface. That
    /// includes the AS_ provider methods from IAppServer as well as the IKNmUbifi methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("75493DB5-E227-4DEE-9F5F-8FA05A4BAFFE"),
    ProgId("KNmUbifiBD.KNmUbifi"),
    ComVisible(true)]
    public class KNmUbifi : IAppServer, IDisposable, IKNmUbifi
    {
        /// <summary>
        /// Channel to the service. It is null until Set_Appserver runs, so any earlier call throws
        /// a NullReferenceException, and the final catch of that method wraps it as a COMException.
        /// </summary>
        private ServiceReference.IKNmUbifiWCF com;
        /// <summary>
        /// Last login input passed to ProgramLogin. InicializaServer replays it to restore the
        /// session after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text from the replayed login in InicializaServer. The error text
        /// becomes the COMException message when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values given to Set_Appserver, kept so InicializaServer can build a new channel
        /// pointing at the same place.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended directly after the exception type name for timeouts, and in some methods for
        /// communication failures. The AS_ methods add no separator, while the later methods insert
        /// two spaces.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmUbifi(){}

        #region Inicialización del servidor

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored input, so it assumes both
        /// Set_Appserver and ProgramLogin have run before. A CommunicationException or timeout
        /// during the replayed login is swallowed by ProgramLogin, which returns 0, so this method
        /// does not throw in that case and the caller's retry hits the new channel anyway.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            int Retorno = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // Only a return of 1 counts as a failed login. Any other value, including the 0 that
            // ProgramLogin returns for swallowed connection errors, lets the caller continue.
            if (Retorno == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        #endregion

        #region Metodos Generales
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The wrapper builds the channel from the two values. Dispose later casts this same
            // object to IClientChannel, so it must be a real WCF client channel.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmUbifiWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        #region AS  Methods
        /// <summary>
        /// A FaultException keeps only the server's message. A CommunicationException reconnects
        /// and retries once. A timeout reconnects but still throws, leaving the retry to the
        /// caller. The retry runs inside a catch block, so if it fails again, the exception leaves
        /// unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull, so the COM client receives a Null variant
                // instead of nothing.
                return res != null ? res : System.DBNull.Value;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                Object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res != null ? res : System.DBNull.Value;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes COM arguments before the call. A null CommandText becomes "". Params is
        /// passed through if it is already an object array, and is otherwise wrapped in a
        /// one-element array. For example, Params = 5 gives prm = {5}, and a DBNull Params becomes
        /// "" and then {""}. Both communication failures and timeouts reconnect and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            object[] prm;
            if (Params is object[] && !(Params is DBNull))
            {
                prm = (object[])Params;
            }
            else
            {
                prm = new object[1];
                prm[0] = Params;
            }
            try
            {
                object reccds;
                reccds = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prm, ref OwnerData);
                // The ref argument always comes back to the COM caller as "". Any changes the
                // server makes to prm are not copied back into Params.
                Params = "";
                return reccds;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                object reccds;
                reccds = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prm, ref OwnerData);
                Params = "";
                return reccds;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                object reccds;
                reccds = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prm, ref OwnerData);
                Params = "";
                return reccds;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A DBNull Data is replaced by {""}. Any other value must already be an object array,
        /// because the cast happens before the try. A wrong type therefore escapes as
        /// InvalidCastException instead of COMException, and a null Data is passed on as a null
        /// array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            if (!(Data is System.DBNull))
                data = (object[])Data;
            else
            {
                data = new object[1];
                data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (System.TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, a timeout here does not reconnect. The next call still
                // uses the same channel.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Returns the service's provider list. A CommunicationException reconnects and retries
        /// once, and a timeout throws without reconnecting.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards OwnerData by ref, so any value the service writes back reaches the COM caller.
        /// It uses the same reconnect-on-communication-failure pattern as AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are passed to the service untouched. Only the exception mapping and
        /// the single retry after a CommunicationException are added here.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries. A CommunicationException is rethrown with just its own message, and
        /// Params and OwnerData come back as the service left them.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);


            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region Administracion

        /// <summary>
        /// Login entry point used directly by the client and by InicializaServer. Connection
        /// failures and timeouts do not throw. They return 0, put the exception message in
        /// p_txtError and set p_data_out to a boxed 0 instead of an array, so callers must check
        /// the error text as well as the return code.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even input that fails the cast becomes the input
                // InicializaServer replays later. The cast failure itself ends in the final catch
                // as a COMException.
                g_data_in = p_data_in;
                object[] Data_in = (object[])p_data_in;
                Int32 Retorno = 0;
                object[] Data_out;
                Retorno = com.ProgramLogin(Data_in, out Data_out, out  p_txtError);
                p_data_out = Data_out;

                return Retorno;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes {""}, and any other value must be an object array. The cast sits
        /// outside the try, so a wrong type throws InvalidCastException unwrapped. This method
        /// never reconnects: a communication failure or timeout becomes a COMException carrying the
        /// type name and the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            if (pDataIN is DBNull)
            {
                data_in = new object[1];
                data_in[0] = "";
            }
            else
            {
                data_in = (object[])pDataIN;
            }

            try
            {
                Int32 typeResult = 0;
                object[] data_Out;
                typeResult = com.Generic(data_in, out data_Out);
                pDataOUT = data_Out;
                return typeResult;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the DateTime produced by the service. Every failure becomes a COMException, with
        /// two spaces between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service and returns nothing. It never reconnects, so a
        /// broken channel surfaces as a COMException with the inactivity message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so input that is not an object array becomes a COMException
        /// starting with "System.InvalidCastException". The service's output array is returned
        /// through pDataOUT unchanged.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrProg = (object[])pArrPrograma;
                object[] pArrProgN;
                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out pArrProgN);
                pDataOUT = pArrProgN;

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result as is. The input must be an object array, and any
        /// failure becomes a COMException with no retry.
        /// </summary>
        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataInN = (object[])pDataIN;
                return com.GenerarRMT(pDataInN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the input array to the service with no result. Error handling is the same as in
        /// GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataInN = (object[])pDataIN;
                com.AsignaEmpresa(pDataInN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The return value, output array and error text all come from the service call.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataInN = (object[])pDataIN;
                object[] pDataOutN;
                Int32 typeResult = com.EjecutarSQL(pDataInN, out pDataOutN, out pStError);
                pDataOUT = pDataOutN;
                return typeResult;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Reconnects, casts the input again and retries once. Failures during the retry
                // are not wrapped, because they are raised inside the catch block.
                InicializaServer();
                object[] pDataInN = (object[])pDataIN;
                object[] pDataOutN;
                Int32 typeResult = com.EjecutarSQL(pDataInN, out pDataOutN, out pStError);
                pDataOUT = pDataOutN;
                return typeResult;
            }
            catch (System.TimeoutException e)
            {
                // Reconnects so the next call uses a fresh channel, but this call still reports
                // the timeout as a COMException.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Does nothing if Set_Appserver never ran. A faulted channel is aborted, because closing a
        /// faulted WCF channel throws. Any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion

    }
}
