/*
 * Passes device requests to helper objects and turns their failures into typed WCF faults. Each
 * operation picks either the helper shared by the whole process or the helper owned by this BLL,
 * based on the request's CreateNewConnection flag. It passes that helper the device parameters and
 * runs the call. If the call succeeds, it can then wait, end the session and close the device, in
 * that order. Both helpers report connect and disconnect events into one static list of device
 * addresses, and that same list answers their availability checks, so a device connected through
 * either helper counts as taken for both. Errors from the helper call come back as
 * FaultException<MTPPSCRAException>: the helper's own fault type keeps its code and extra data,
 * and every other error gets code 101.
 */
using System;
using System.Collections;
using System.ServiceModel;

namespace SOLRILIO.WEBAPI
{
    /// <summary>
    /// Holds two kinds of state. Per-instance state is the helper used for new-connection requests.
    /// Static state is the shared helper, the debug logger and the list of connected devices, and
    /// every instance and thread works on the same objects.
    /// </summary>
    public class BLL
    {
        public BLL()
        {
            // The handlers hooked here are static, so this instance's helper reports into the same
            // list as the shared helper. The helper's events hold no reference back to this BLL.
            // The field initializer has already created m_SOLRILIOHelperNew before this body runs,
            // so it is not null here.
            m_SOLRILIOHelperNew.deviceConnectionHasChanged += new EventHandler<MTPPSCRAHelper.ConnectionInfo>(M_SOLRILIOHelper_deviceConnectionHasChanged);
            m_SOLRILIOHelperNew.isDeviceAvailable += new MTPPSCRAHelper.DeviceAvailable(M_SOLRILIOHelper_isDeviceAvailable);
        }
        // the shared helper's handlers are added once, not once per BLL (each request makes one)
        static BLL()
        {
            // Static field initializers run before the static constructor body, so
            // m_SOLRILIOHelper already exists here even though it is declared further down.
            m_SOLRILIOHelper.deviceConnectionHasChanged += new EventHandler<MTPPSCRAHelper.ConnectionInfo>(M_SOLRILIOHelper_deviceConnectionHasChanged);
            m_SOLRILIOHelper.isDeviceAvailable += new MTPPSCRAHelper.DeviceAvailable(M_SOLRILIOHelper_isDeviceAvailable);
        }
        /// <summary>
        /// Asks the shared helper only, never this instance's helper, and returns its success flag
        /// along with the ID in the out parameter.
        /// </summary>
        public bool getOpenedDeviceID(out string deviceId)
        {
            return m_SOLRILIOHelper.getOpenedDeviceID(out deviceId);
        }

        /// <summary>
        /// Looks the ID up through the shared helper only; CreateNewConnection plays no part here.
        /// </summary>
        public bool IsDeviceExist(string deviceid)
        {
            return m_SOLRILIOHelper.IsDeviceExist(deviceid);
        }

        /// <summary>
        /// Answers the helpers' availability check from the shared list. A listed ID is unavailable
        /// (false); any other ID, including one never seen, is available (true). For example, after
        /// a connect event for "A", asking for "A" returns false until a disconnect event for "A"
        /// removes it. The strings are compared with string equality, so "a" and "A" are different
        /// devices.
        /// </summary>
        private static bool M_SOLRILIOHelper_isDeviceAvailable(string DeviceID)
        {
            if (connectedDeviceArray.Contains(DeviceID))
            {
                m_SOLRILIOCommon.debugMessage(": BLL:M_SOLRILIOHelper_isDeviceAvailable: " + DeviceID + " Is Not Availble");
                return false;
            }
            m_SOLRILIOCommon.debugMessage(": BLL:M_SOLRILIOHelper_isDeviceAvailable: " + DeviceID + " Is Availble");
            return true;
        }

        private static void M_SOLRILIOHelper_deviceConnectionHasChanged(object sender, MTPPSCRAHelper.ConnectionInfo e)
        {
            // Keeps the shared list in step with connection events from both helper kinds, keyed
            // by e.DeviceAddress.
            if (e.isConnected)
            {
                m_SOLRILIOCommon.debugMessage(": BLL:M_SOLRILIOHelper_deviceConnectionHasChanged: Added Device From List: Device ID: " + e.DeviceAddress);
                // This guard keeps at most one entry per address. A repeated connect event
                // therefore adds nothing, and one disconnect is enough to clear the device.
                if (!connectedDeviceArray.Contains(e.DeviceAddress))
                {
                    connectedDeviceArray.Add(e.DeviceAddress);
                }
            }
            else
            {
                m_SOLRILIOCommon.debugMessage(": BLL:M_SOLRILIOHelper_deviceConnectionHasChanged: Removed Device From List: Device ID: " + e.DeviceAddress);
                // ArrayList.Remove drops the first match and does nothing when the address is
                // absent. A disconnect for a device that was never listed leaves the list
                // unchanged.
                connectedDeviceArray.Remove(e.DeviceAddress);
            }
        }

        /// <summary>
        /// Public status texts. Because they are const, their values are copied into any assembly
        /// that references them when it is compiled, so a change reaches that assembly only after
        /// it is rebuilt.
        /// </summary>
        public const string PPSCRA_OPERATION_STATUS_OK = "OK";
        public const string PPSCRA_OPERATION_STATUS__USER_CANCEL = "User Cancel";
        public const string PPSCRA_OPERATION_STATUS_TIMEOUT = "Timeout";
        public const string PPSCRA_OPERATION_STATUS_HOST_CANCEL = "Host Cancel";
        public const string PPSCRA_OPERATION_STATUS_VERIFY_FAIL = "Verify Fail";
        public const string PPSCRA_OPERATION_STATUS_KEYPAD_SECURITY = "KeyPad Security";
        /// <summary>
        /// Helper used when a request sets CreateNewConnection. A new one is created with each BLL
        /// and wired to the shared handlers in the instance constructor.
        /// </summary>
        MTPPSCRAHelper m_SOLRILIOHelperNew = new MTPPSCRAHelper();
        /// <summary>
        /// Shared by all instances and used here only to write debug messages.
        /// </summary>
        static MTPPSCRACommon m_SOLRILIOCommon = new MTPPSCRACommon();
        /// <summary>
        /// Process-wide helper. It serves requests with CreateNewConnection false, and also
        /// operation status, the opened-device query, device lookup and ReleaseDevice.
        /// </summary>
        static MTPPSCRAHelper m_SOLRILIOHelper = new MTPPSCRAHelper();
        /// <summary>
        /// Addresses of devices currently reported as connected, filled only by the
        /// connection-change handler and read by the availability handler.
        /// </summary>
        static ArrayList connectedDeviceArray = new ArrayList();

        /// <summary>
        /// Uses only the shared helper and sets no device parameters before the call.
        /// </summary>
        public RequestOperationStatusResponse RequestOperationStatus()
        {
            // The new object here is replaced by the helper's result; every catch below rethrows,
            // so this default is never returned.
            RequestOperationStatusResponse RequestOperationStatusResponse = new RequestOperationStatusResponse();
            try
            {
                RequestOperationStatusResponse = m_SOLRILIOHelper.RequestOperationStatus();
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                // The helper's own fault type passes its code, extra data and timestamp through to
                // the client. Catch blocks are tried top to bottom, so this specific type is
                // matched before the general FaultException and Exception handlers.
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                // Any other WCF fault keeps only its message; its detail is replaced by an empty
                // one and its code becomes 101.
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                // Every remaining exception, including null dereferences, is reported the same way
                // with code 101. The client therefore sees a FaultException<MTPPSCRAException> for
                // any failure of the helper call.
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            return RequestOperationStatusResponse;
        }
        /// <summary>
        /// Of the operations here, this one alone checks the request and its Data before touching a
        /// helper.
        /// </summary>
        public RequestEMVTagsResponse RequestEMVTags(RequestEMVTagsRequest RequestEMVTagsRequest)
        {
            RequestEMVTagsResponse RequestEMVTagsResponse = new RequestEMVTagsResponse();
            // These checks throw before the try block. Their faults reach the client directly with
            // code 101, and no helper is called or configured.
            if (RequestEMVTagsRequest == null)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, "Invalid Request Object", new FaultCode(System.Convert.ToString(101)));
            }
            if (RequestEMVTagsRequest.Data == null)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, "Invalid Data Request Object", new FaultCode(System.Convert.ToString(101)));
            }
            try
            {
                // True selects this BLL's own helper and false the process-wide one. The same flag
                // is read again in each later step, so all of them act on the helper chosen here.
                if (RequestEMVTagsRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestEMVTagsRequest.DeviceID, RequestEMVTagsRequest.CreateNewConnection);
                    RequestEMVTagsResponse = m_SOLRILIOHelperNew.RequestEMVTags(RequestEMVTagsRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestEMVTagsRequest.DeviceID, RequestEMVTagsRequest.CreateNewConnection);
                    RequestEMVTagsResponse = m_SOLRILIOHelper.RequestEMVTags(RequestEMVTagsRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // The following steps run only after a successful call, since every catch rethrows.
            // They sit outside the try, so an exception from endSession or closeDevice propagates
            // as it is, without being wrapped in an MTPPSCRAException fault.
            if (RequestEMVTagsRequest.EndSession)
            {
                if (RequestEMVTagsRequest.WaitBeforeEndSession > 0)
                {
                    // Thread.Sleep takes milliseconds and blocks the request thread. For example,
                    // WaitBeforeEndSession 500 pauses half a second before the session ends; zero
                    // or a negative value skips the pause.
                    System.Threading.Thread.Sleep(RequestEMVTagsRequest.WaitBeforeEndSession);
                }
                if (RequestEMVTagsRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestEMVTagsRequest.EndSessionDisplayMessage);

                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestEMVTagsRequest.EndSessionDisplayMessage);
                }
            }
            // Closing does not depend on ending the session. closeDevice still receives the
            // EndSession flag and message, so with both flags set the helper is given the
            // end-session request twice: once here and once through endSession.
            if (RequestEMVTagsRequest.CloseDevice)
            {
                if (RequestEMVTagsRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestEMVTagsRequest.EndSession, RequestEMVTagsRequest.EndSessionDisplayMessage);

                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestEMVTagsRequest.EndSession, RequestEMVTagsRequest.EndSessionDisplayMessage);
                }
            }
            return RequestEMVTagsResponse;
        }
        /// <summary>
        /// Of the card operations, this one alone adds a second, success-dependent pause before
        /// closing.
        /// </summary>
        public RequestSendCommandResponse RequestSendCommand(RequestSendCommandRequest RequestSendCommandRequest)
        {
            RequestSendCommandResponse RequestSendCommandResponse = new RequestSendCommandResponse();
            try
            {
                // A null request is rejected inside the try. The FaultException handler below
                // therefore catches this fault and rethrows it with the same message and code 101
                // but a new empty detail.
                if (RequestSendCommandRequest != null)
                {
                    if (RequestSendCommandRequest.CreateNewConnection)
                    {
                        m_SOLRILIOHelperNew.SetDeviceParameter(RequestSendCommandRequest.DeviceID, RequestSendCommandRequest.CreateNewConnection);
                        RequestSendCommandResponse = m_SOLRILIOHelperNew.RequestSendCommand(RequestSendCommandRequest);
                    }
                    else
                    {
                        m_SOLRILIOHelper.SetDeviceParameter(RequestSendCommandRequest.DeviceID, RequestSendCommandRequest.CreateNewConnection);
                        RequestSendCommandResponse = m_SOLRILIOHelper.RequestSendCommand(RequestSendCommandRequest);
                    }
                }
                else
                {
                    MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                    throw new FaultException<MTPPSCRAException>(ErrorDetail, "Invalid Parameter", new FaultCode(System.Convert.ToString(101)));
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // The pause before ending the session happens only when EndSession is set; on its own,
            // WaitBeforeEndSession has no effect.
            if (RequestSendCommandRequest.EndSession && RequestSendCommandRequest.WaitBeforeEndSession > 0)
            {
                System.Threading.Thread.Sleep(RequestSendCommandRequest.WaitBeforeEndSession);
            }
            if (RequestSendCommandRequest.EndSession)
            {
                if (RequestSendCommandRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestSendCommandRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestSendCommandRequest.EndSessionDisplayMessage);
                }
            }
            if (RequestSendCommandRequest.CloseDevice)
            {
                // This pause happens only before a close and only when the command reported
                // success; a failed command closes at once. WaitTime is multiplied by 1100 to give
                // milliseconds, so WaitTime 3 sleeps 3300 ms, and WaitTime 0 or below skips the
                // pause.
                if (RequestSendCommandRequest.WaitTime > 0 && RequestSendCommandResponse.ResultStatus)
                {
                    System.Threading.Thread.Sleep(RequestSendCommandRequest.WaitTime * 1100);
                }

                if (RequestSendCommandRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestSendCommandRequest.EndSession, RequestSendCommandRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestSendCommandRequest.EndSession, RequestSendCommandRequest.EndSessionDisplayMessage);
                }
            }
            return RequestSendCommandResponse;
        }
        /// <summary>
        /// There is no null check on the request. A null argument fails on the first property read
        /// inside the try and returns as a code 101 fault carrying the NullReferenceException
        /// message.
        /// </summary>
        public RequestCardSwipeResponse RequestCardSwipe(RequestCardSwipeRequest RequestCardSwipeRequest)
        {
            RequestCardSwipeResponse RequestCardSwipeResponse = new RequestCardSwipeResponse();
            try
            {
                // The helper is configured and called in one branch; splitting SetDeviceParameter
                // and the request across helpers would send the request to a helper that was not
                // given this DeviceID.
                if (RequestCardSwipeRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestCardSwipeRequest.DeviceID, RequestCardSwipeRequest.CreateNewConnection);
                    RequestCardSwipeResponse = m_SOLRILIOHelperNew.RequestCardSwipe(RequestCardSwipeRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestCardSwipeRequest.DeviceID, RequestCardSwipeRequest.CreateNewConnection);
                    RequestCardSwipeResponse = m_SOLRILIOHelper.RequestCardSwipe(RequestCardSwipeRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // The order is wait, end session, close. The wait is nested under EndSession, so
            // without EndSession it is skipped even when a value is set.
            if (RequestCardSwipeRequest.EndSession)
            {
                if (RequestCardSwipeRequest.WaitBeforeEndSession > 0)
                {
                    System.Threading.Thread.Sleep(RequestCardSwipeRequest.WaitBeforeEndSession);
                }
                if (RequestCardSwipeRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestCardSwipeRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestCardSwipeRequest.EndSessionDisplayMessage);
                }
            }
            // Closing uses the same helper choice again and also passes EndSession, so the helper
            // knows whether the session was meant to end.
            if (RequestCardSwipeRequest.CloseDevice)
            {
                if (RequestCardSwipeRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestCardSwipeRequest.EndSession, RequestCardSwipeRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestCardSwipeRequest.EndSession, RequestCardSwipeRequest.EndSessionDisplayMessage);
                }
            }
            return RequestCardSwipeResponse;
        }
        /// <summary>
        /// Follows the same select, call, wait, end-session and close sequence as RequestCardSwipe.
        /// Each step chooses its helper again from CreateNewConnection, so a change to one branch
        /// needs the same change in its pair.
        /// </summary>
        public RequestManualCardResponse RequestManualCard(RequestManualCardRequest RequestManualCardRequest)
        {
            RequestManualCardResponse RequestManualCardResponse = new RequestManualCardResponse();
            try
            {
                // On the true branch only this BLL's helper is configured and used; the shared
                // helper's device settings stay as they were.
                if (RequestManualCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestManualCardRequest.DeviceID, RequestManualCardRequest.CreateNewConnection);
                    RequestManualCardResponse = m_SOLRILIOHelperNew.RequestManualCard(RequestManualCardRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestManualCardRequest.DeviceID, RequestManualCardRequest.CreateNewConnection);
                    RequestManualCardResponse = m_SOLRILIOHelper.RequestManualCard(RequestManualCardRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // The manual-card result is held until the optional wait, session end and close are
            // done, so the caller's reply comes at least WaitBeforeEndSession milliseconds later.
            if (RequestManualCardRequest.EndSession)
            {
                if (RequestManualCardRequest.WaitBeforeEndSession > 0)
                {
                    System.Threading.Thread.Sleep(RequestManualCardRequest.WaitBeforeEndSession);
                }
                if (RequestManualCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestManualCardRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestManualCardRequest.EndSessionDisplayMessage);
                }
            }
            if (RequestManualCardRequest.CloseDevice)
            {
                if (RequestManualCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestManualCardRequest.EndSession, RequestManualCardRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestManualCardRequest.EndSession, RequestManualCardRequest.EndSessionDisplayMessage);
                }
            }
            return RequestManualCardResponse;
        }

        /// <summary>
        /// Same flow as the other card operations. With a null request, the first property read
        /// fails inside the try, and the client gets a code 101 fault.
        /// </summary>
        public RequestPINResponse RequestPIN(RequestPINRequest RequestPINRequest)
        {
            RequestPINResponse RequestPINResponse = new RequestPINResponse();
            try
            {
                // The per-instance helper has its device set here before the PIN request, just as
                // the shared helper is set on the other branch.
                if (RequestPINRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestPINRequest.DeviceID, RequestPINRequest.CreateNewConnection);
                    RequestPINResponse = m_SOLRILIOHelperNew.RequestPIN(RequestPINRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestPINRequest.DeviceID, RequestPINRequest.CreateNewConnection);
                    RequestPINResponse = m_SOLRILIOHelper.RequestPIN(RequestPINRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // For example, with EndSession true, WaitBeforeEndSession 1000 and CloseDevice true,
            // the reply comes after a one-second pause, a session end and a device close, in that
            // order.
            if (RequestPINRequest.EndSession)
            {
                if (RequestPINRequest.WaitBeforeEndSession > 0)
                {
                    System.Threading.Thread.Sleep(RequestPINRequest.WaitBeforeEndSession);
                }
                if (RequestPINRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestPINRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestPINRequest.EndSessionDisplayMessage);
                }
            }
            // Closing runs even when EndSession is false; the false flag is then passed on to
            // closeDevice.
            if (RequestPINRequest.CloseDevice)
            {
                if (RequestPINRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestPINRequest.EndSession, RequestPINRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestPINRequest.EndSession, RequestPINRequest.EndSessionDisplayMessage);
                }
            }
            return RequestPINResponse;
        }
        /// <summary>
        /// Same flow as the other operations: choose the helper, set the device, send, then the
        /// optional wait, session end and close.
        /// </summary>
        public RequestSendAcquirerResponseResponse RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest RequestSendAcquirerResponseRequest)
        {
            RequestSendAcquirerResponseResponse RequestSendAcquirerResponseResponse = new RequestSendAcquirerResponseResponse();

            try
            {
                // The flag selects the helper once for the call; the session-end and close steps
                // below select it again in the same way.
                if (RequestSendAcquirerResponseRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestSendAcquirerResponseRequest.DeviceID, RequestSendAcquirerResponseRequest.CreateNewConnection);
                    RequestSendAcquirerResponseResponse = m_SOLRILIOHelperNew.RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestSendAcquirerResponseRequest.DeviceID, RequestSendAcquirerResponseRequest.CreateNewConnection);
                    RequestSendAcquirerResponseResponse = m_SOLRILIOHelper.RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // These steps run only after the acquirer response was sent without an exception.
            if (RequestSendAcquirerResponseRequest.EndSession)
            {
                if (RequestSendAcquirerResponseRequest.WaitBeforeEndSession > 0)
                {
                    System.Threading.Thread.Sleep(RequestSendAcquirerResponseRequest.WaitBeforeEndSession);
                }
                if (RequestSendAcquirerResponseRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestSendAcquirerResponseRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestSendAcquirerResponseRequest.EndSessionDisplayMessage);
                }
            }
            if (RequestSendAcquirerResponseRequest.CloseDevice)
            {
                if (RequestSendAcquirerResponseRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestSendAcquirerResponseRequest.EndSession, RequestSendAcquirerResponseRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestSendAcquirerResponseRequest.EndSession, RequestSendAcquirerResponseRequest.EndSessionDisplayMessage);
                }
            }
            return RequestSendAcquirerResponseResponse;
        }
        /// <summary>
        /// No wait, session-end or close steps follow the call here; the response is returned as
        /// soon as the helper answers.
        /// </summary>
        public RequestEndEMVSessionResponse RequestEndEMVSession(RequestEndEMVSessionRequest DeviceRequest)
        {
            RequestEndEMVSessionResponse RequestEndEMVSessionResponse = new RequestEndEMVSessionResponse();
            try
            {
                // On the new-connection path, this instance's helper is called without
                // SetDeviceParameter, unlike the shared path. DeviceID reaches it only inside
                // DeviceRequest.
                if (DeviceRequest.CreateNewConnection)
                {
                    RequestEndEMVSessionResponse = m_SOLRILIOHelperNew.RequestEndEMVSession(DeviceRequest);
                }
                else
                {
                    // The shared helper is given DeviceID and a false flag before the request.
                    m_SOLRILIOHelper.SetDeviceParameter(DeviceRequest.DeviceID, DeviceRequest.CreateNewConnection);
                    RequestEndEMVSessionResponse = m_SOLRILIOHelper.RequestEndEMVSession(DeviceRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            return RequestEndEMVSessionResponse;
        }

        /// <summary>
        /// Has the same shape as RequestEndEMVSession: no post-steps, and no SetDeviceParameter on
        /// the new-connection path.
        /// </summary>
        public RequestDeviceStatusResponse GetDeviceStatus(RequestDeviceStatusRequest DeviceRequest)
        {
            RequestDeviceStatusResponse RequestDeviceStatusResponse = new RequestDeviceStatusResponse();
            try
            {
                // The per-instance helper is called directly; it has had no device parameters set
                // by this method.
                if (DeviceRequest.CreateNewConnection)
                {
                    RequestDeviceStatusResponse = m_SOLRILIOHelperNew.RequestDeviceStatus(DeviceRequest);
                }
                else
                {
                    // The shared path sets the device first, as every other shared-helper call
                    // here does.
                    m_SOLRILIOHelper.SetDeviceParameter(DeviceRequest.DeviceID, DeviceRequest.CreateNewConnection);
                    RequestDeviceStatusResponse = m_SOLRILIOHelper.RequestDeviceStatus(DeviceRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            return RequestDeviceStatusResponse;
        }
        /// <summary>
        /// Always acts on the shared helper, whatever the request holds. It passes true as
        /// closeDevice's end-session argument, and this instance's own helper is left as it is. A
        /// null request fails inside the try and comes back as a code 101 fault.
        /// </summary>
        public void ReleaseDevice(ReleaseDeviceExRequest ReleaseDeviceExRequest) {
            try
            {
                m_SOLRILIOHelper.closeDevice(true, ReleaseDeviceExRequest.EndSessionDisplayMessage);

            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
        }
        /// <summary>
        /// Same select, call, wait, end and close flow. After a new-connection request it also
        /// drops this instance's helper.
        /// </summary>
        public RequestSmartCardResponse RequestSmartCard(RequestSmartCardRequest RequestSmartCardRequest)
        {
            RequestSmartCardResponse RequestSmartCardResponse = new RequestSmartCardResponse();

            try
            {
                // A true flag configures and uses the per-instance helper, which must still be
                // non-null at this point.
                if (RequestSmartCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestSmartCardRequest.DeviceID, RequestSmartCardRequest.CreateNewConnection);
                    RequestSmartCardResponse = m_SOLRILIOHelperNew.RequestSmartCard(RequestSmartCardRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestSmartCardRequest.DeviceID, RequestSmartCardRequest.CreateNewConnection);
                    RequestSmartCardResponse = m_SOLRILIOHelper.RequestSmartCard(RequestSmartCardRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // The wait applies only when EndSession is set, as in the other operations.
            if (RequestSmartCardRequest.EndSession)
            {
                if (RequestSmartCardRequest.WaitBeforeEndSession > 0)
                {
                    System.Threading.Thread.Sleep(RequestSmartCardRequest.WaitBeforeEndSession);
                }
                if (RequestSmartCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestSmartCardRequest.EndSessionDisplayMessage);

                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestSmartCardRequest.EndSessionDisplayMessage);
                }
            }
            if (RequestSmartCardRequest.CloseDevice)
            {
                if (RequestSmartCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestSmartCardRequest.EndSession, RequestSmartCardRequest.EndSessionDisplayMessage);

                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestSmartCardRequest.EndSession, RequestSmartCardRequest.EndSessionDisplayMessage);
                }
            }
            // Once this runs, m_SOLRILIOHelperNew is null. A later CreateNewConnection call on the
            // same BLL would fail with a code 101 fault, so such an instance can serve only one
            // new-connection request. The step is skipped when an earlier step throws.
            if (RequestSmartCardRequest.CreateNewConnection)
            {
                m_SOLRILIOHelperNew = null;
            }
            return RequestSmartCardResponse;
        }
        /// <summary>
        /// Takes the same request type as RequestSmartCard but calls the helper's Ex variant.
        /// Unlike RequestSmartCard, it keeps this instance's helper afterwards.
        /// </summary>
        public RequestSmartCardExResponse RequestSmartCardEx(RequestSmartCardRequest RequestSmartCardRequest)
        {
            RequestSmartCardExResponse RequestSmartCardExResponse = new RequestSmartCardExResponse();

            try
            {
                // Chooses the helper from the flag and gives it DeviceID before the Ex request,
                // like the other operations.
                if (RequestSmartCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestSmartCardRequest.DeviceID, RequestSmartCardRequest.CreateNewConnection);
                    RequestSmartCardExResponse = m_SOLRILIOHelperNew.RequestSmartCardEx(RequestSmartCardRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestSmartCardRequest.DeviceID, RequestSmartCardRequest.CreateNewConnection);
                    RequestSmartCardExResponse = m_SOLRILIOHelper.RequestSmartCardEx(RequestSmartCardRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // The steps after the call match RequestSmartCard: wait, end session, close.
            if (RequestSmartCardRequest.EndSession)
            {
                if (RequestSmartCardRequest.WaitBeforeEndSession > 0)
                {
                    System.Threading.Thread.Sleep(RequestSmartCardRequest.WaitBeforeEndSession);
                }
                if (RequestSmartCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestSmartCardRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestSmartCardRequest.EndSessionDisplayMessage);
                }
            }
            if (RequestSmartCardRequest.CloseDevice)
            {
                if (RequestSmartCardRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestSmartCardRequest.EndSession, RequestSmartCardRequest.EndSessionDisplayMessage);

                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestSmartCardRequest.EndSession, RequestSmartCardRequest.EndSessionDisplayMessage);
                }
            }
            return RequestSmartCardExResponse;
        }
        /// <summary>
        /// Same flow as the other operations. The signature result is returned only after any wait,
        /// session end and close have finished.
        /// </summary>
        public RequestSignatureResponse RequestSignature(RequestSignatureRequest RequestSignatureRequest)
        {
            RequestSignatureResponse RequestSignatureResponse = new RequestSignatureResponse();

            try
            {
                // The per-instance branch sets the device on this BLL's helper; the shared branch
                // sets it on the process-wide helper.
                if (RequestSignatureRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.SetDeviceParameter(RequestSignatureRequest.DeviceID, RequestSignatureRequest.CreateNewConnection);
                    RequestSignatureResponse = m_SOLRILIOHelperNew.RequestSignature(RequestSignatureRequest);
                }
                else
                {
                    m_SOLRILIOHelper.SetDeviceParameter(RequestSignatureRequest.DeviceID, RequestSignatureRequest.CreateNewConnection);
                    RequestSignatureResponse = m_SOLRILIOHelper.RequestSignature(RequestSignatureRequest);
                }
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                ErrorDetail.AdditionalData = ex.AdditionalData;
                ErrorDetail.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException ErrorDetail = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(ErrorDetail, ex.Message, new FaultCode(System.Convert.ToString(101)));
            }
            // These steps run only if the signature call did not throw; a pause here delays the
            // reply by WaitBeforeEndSession milliseconds.
            if (RequestSignatureRequest.EndSession)
            {
                if (RequestSignatureRequest.WaitBeforeEndSession > 0)
                {
                    System.Threading.Thread.Sleep(RequestSignatureRequest.WaitBeforeEndSession);
                }
                if (RequestSignatureRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.endSession(RequestSignatureRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.endSession(RequestSignatureRequest.EndSessionDisplayMessage);
                }
            }
            // Closing reuses the helper choice and passes EndSession and the display message to
            // closeDevice.
            if (RequestSignatureRequest.CloseDevice)
            {
                if (RequestSignatureRequest.CreateNewConnection)
                {
                    m_SOLRILIOHelperNew.closeDevice(RequestSignatureRequest.EndSession, RequestSignatureRequest.EndSessionDisplayMessage);
                }
                else
                {
                    m_SOLRILIOHelper.closeDevice(RequestSignatureRequest.EndSession, RequestSignatureRequest.EndSessionDisplayMessage);
                }
            }
            return RequestSignatureResponse;
        }
    }
}
