/*
 * Runs a PIN-entry session on a device, either with a supplied PAN or with the PAN read from a
 * card, and can end that session with a success, failure or cancel outcome. Each constructor
 * records one kind of request, and GetBusinessLogic attaches later requests to the same instance,
 * so an end-session request reaches the object that holds the open session. Start connects,
 * subscribes once, and then either ends the session or starts a PIN or PAN request. OnEvent fills
 * the PIN and PAN responses from device data and status events, and MakeResponse chooses which
 * response to publish and with what state.
 */
using System;
using System.Linq;
using MagTek;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class DynaFlexRequestPIN : BasicBusinessLogic, IEventSubscriber
    {
        EnterPINWithPANRequest pinRequest;
        RequestPINWithPANFromCardRequest panRequest;
        EndPinSessionRequest endRequest;
        private EnterPINWithPANResponse pinResponse = new EnterPINWithPANResponse();
        private RequestPINWithPANFromCardResponse panResponse = new RequestPINWithPANFromCardResponse();
        private EndPINSessionResponse endResponse = new EndPINSessionResponse();
        /// <summary>
        /// Tracks the session. It is set to Started after a request is accepted or on an operation
        /// Start event, and to End on some events. Terminate reads it to decide whether an open
        /// session must be closed.
        /// </summary>
        private PINSessionState sessionState;
        private DeviceType deviceType;
        /// <summary>
        /// Prevents a second subscription when Start runs again on an instance that
        /// GetBusinessLogic has reused.
        /// </summary>
        private bool subscribed;

        public DynaFlexRequestPIN(IDevice device, EnterPINWithPANRequest request)
       : base(device)
        {
            pinRequest = request;
            pinResponse.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            // The end-session response takes the same ID, so a later end request answered by this
            // instance reports the same device.
            endResponse.DeviceID = pinResponse.DeviceID;
            Name = "MTUSDK Request PIN";
            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        public DynaFlexRequestPIN(IDevice device, RequestPINWithPANFromCardRequest request)
        : base(device)
        {
            panRequest = request;
            panResponse.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            endResponse.DeviceID = panResponse.DeviceID;
            Name = "MTUSDK Request PIN";
            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~DynaFlexRequestPIN()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { /* class destructor. Exceptions here are irrelevant */ }
        }

        /// <summary>
        /// Routes a follow-up request. A SendCommand request goes to a separate business-logic
        /// object, while PIN, PAN and end-session requests are stored on this instance, which is
        /// returned. Storing a request replaces the earlier one of the same kind, any other request
        /// type yields null, and a null request throws on GetType.
        /// </summary>
        public override IBusinessLogic GetBusinessLogic(Type BusinessLogicType, object request)
        {
            if (BusinessLogicType == typeof(SendCommand) && typeof(SendCommandRequest).IsAssignableFrom(request.GetType()))
            {
                return BusinessLogicManager.GetBusinessLogic(Device, request as SendCommandRequest);
            }

            if (typeof(EnterPINWithPANRequest).IsAssignableFrom(request.GetType()))
            {
                pinRequest = request as EnterPINWithPANRequest;
                return this;
            }
            if (typeof(RequestPINWithPANFromCardRequest).IsAssignableFrom(request.GetType()))
            {
                panRequest = request as RequestPINWithPANFromCardRequest;
                return this;
            }
            if (typeof(EndPinSessionRequest).IsAssignableFrom(request.GetType()))
            {
                endRequest = request as EndPinSessionRequest;
                return this;
            }

            return null;

        }

        /// <summary>
        /// An attached end request takes priority: only the end response is published, and the PIN
        /// and PAN responses are left untouched. Otherwise each request that is present has its own
        /// response updated and published. The PAN response reports Start on every success.
        /// </summary>
        private void MakeResponse(bool success, string message)
        {
            if (endRequest != null)
            {
                endResponse.ResultStatus = success;
                endResponse.ResultMessage = message;
                endResponse.State = sessionState;
                UpdateState(success ? BL_State.Data : BL_State.Error, message, endResponse);
                return;
            }

            if (pinRequest != null)
            {
                pinResponse.ResultStatus = success;
                pinResponse.ResultMessage = message;
                pinResponse.State = sessionState;
                // For example, success while sessionState is Started gives BL_State.Start, success
                // with End gives Data, and any failure gives Error.
                UpdateState(success ? sessionState == PINSessionState.Started ? BL_State.Start : BL_State.Data : BL_State.Error, message, pinResponse);
            }
            if (panRequest != null)
            {
                panResponse.ResultStatus = success;
                panResponse.ResultMessage = message;
                panResponse.State = sessionState;
                UpdateState(success ? BL_State.Start : BL_State.Error, message, panResponse);
            }
        }

        public override void Start()
        {

            // On a TDYNAMO device only the PIN-with-PAN path is accepted; without a PIN request
            // the call is refused before any connection is made.
            if (deviceType == DeviceType.MTDEVICE_TYPE_TDYNAMO && pinRequest == null)
            {
                MakeResponse(false, panResponse.DeviceID + " does not support this function!");
                return;
            }
            Connect();
            if (!subscribed)
            {
                subscribed = true;
                Device.subscribeAll(this);
            }
            base.Start();
            if (pinRequest != null)
            {
                // When an end request is attached, Start closes the session instead of opening a
                // new one and reports the result immediately.
                if (endRequest != null)
                {
                    bool success = EndPin(endRequest.Option);
                    MakeResponse(success, success ? "Session Ended" : "End PIN Session Failed");
                    return;
                }

                // All numeric settings are cast to byte, and a blank PAN is sent as an empty
                // string.
                if (!Device.requestPIN(new PINRequest((byte)pinRequest.WaitTime, (byte)pinRequest.PINMode, (byte)pinRequest.MinPINLength, (byte)pinRequest.MaxPINLength, (byte)pinRequest.Tones, (byte)pinRequest.Format, string.IsNullOrWhiteSpace(pinRequest.PAN) ? "" : pinRequest.PAN)))
                {
                    MakeResponse(false, "Failed to start PIN request!");
                    return;
                }

                // The state becomes Started only after the device accepts the request, so a
                // refused request leaves Terminate with nothing to close.
                sessionState = PINSessionState.Started;
            }

            else if (panRequest != null)
            {
                if (endRequest != null)
                {
                    bool success = EndPan(endRequest.Option);
                    MakeResponse(success, success ? "Session Ended" : "End PIN Session Failed");
                    return;
                }
                // The PAN entry methods from the request are turned into the device's
                // payment-method list; EndPan rebuilds the same list.
                var methods = SmartCardRequest.GetPaymentMethods(panRequest.UserSupplyPANMethods);

                // The PAN request and its PIN request share the same wait time. The PIN request
                // carries an empty PAN, and its remaining settings come from the request.
                if (!Device.requestPAN(
                     new PANRequest()
                     {
                         Timeout = (byte)panRequest.WaitTime,
                         PaymentMethods = methods.ToList()
                     },
                     new PINRequest((byte)panRequest.WaitTime, (byte)panRequest.PINMode, (byte)panRequest.MinPINLength, (byte)panRequest.MaxPINLength, (byte)panRequest.Tones, (byte)panRequest.Format, "")))
                {
                    MakeResponse(false, "Failed to start PAN request!");
                    return;
                }

                sessionState = PINSessionState.Started;

            }
        }



        public override void Terminate()
        {

            // Only an open session is closed. The attached end request's option is used if there
            // is one; otherwise the session is cancelled.
            if (sessionState == PINSessionState.Started)
            {
                if (pinRequest != null)
                {
                    EndPin(endRequest == null ? EndPinSessionOptions.Cancel : endRequest.Option);
                }
                else if (panRequest != null)
                {
                    EndPan(endRequest == null ? EndPinSessionOptions.Cancel : endRequest.Option);
                }

            }
            base.Terminate();
        }

        /// <summary>
        /// Ends a PIN session by sending another PIN request whose mode byte carries the outcome:
        /// Success gives 0xFF, Failed gives 0xFE and Cancel gives 0xFD, and any other option keeps
        /// the 0xFF default. The length limits 4 and 12, tones 0 and format 1 are fixed. pinRequest
        /// must be set, because its WaitTime is read.
        /// </summary>
        public bool EndPin(EndPinSessionOptions option)
        {
            byte pinMode = 0xFF;
            if (option == EndPinSessionOptions.Success)
            {
                pinMode = 0xFF;
            }
            if (option == EndPinSessionOptions.Failed)
            {
                pinMode = 0xFE;
            }
            if (option == EndPinSessionOptions.Cancel)
            {
                pinMode = 0xFD;
            }

            return Device.requestPIN(new PINRequest((byte)pinRequest.WaitTime, pinMode, 4, 12, 0, 1, ""));

        }
        /// <summary>
        /// Uses the same outcome mapping as EndPin, but sends it as a PAN request rebuilt from
        /// panRequest, with format 0 instead of 1.
        /// </summary>
        public bool EndPan(EndPinSessionOptions option)
        {
            byte pinMode = 0xFF;
            if (option == EndPinSessionOptions.Success)
            {
                pinMode = 0xFF;
            }
            if (option == EndPinSessionOptions.Failed)
            {
                pinMode = 0xFE;
            }
            if (option == EndPinSessionOptions.Cancel)
            {
                pinMode = 0xFD;
            }
            var methods = SmartCardRequest.GetPaymentMethods(panRequest.UserSupplyPANMethods);

            return Device.requestPAN(
                new PANRequest()
                {
                    PaymentMethods = methods.ToList(),
                    Timeout = (byte)panRequest.WaitTime
                },
                new PINRequest((byte)panRequest.WaitTime, pinMode, 4, 12, 0, 0, ""));

        }
        public void OnEvent(EventType eventType, IData data)
        {
            Logger.Log(string.Format("{0} - {1}", eventType, data.StringValue));

            // PAN data only fills the PAN response; nothing is published until PIN data or a
            // status event arrives.
            if (eventType == EventType.MTUSDK_EVENT_PAN_DATA_RCV)
            {
                var pan = PANDataBuilder.GetPANData(deviceType, data.ByteArray);
                panResponse.PAN = new Models.PANData();
                panResponse.PAN.KSN = pan.KSN.ByteArrayToHexString();
                panResponse.PAN.Data = pan.Data.ByteArrayToHexString();
                panResponse.PAN.EncryptionType = pan.EncryptionType;

            }

            else if (eventType == EventType.MTUSDK_EVENT_PIN_DATA_RCV)
            {
                // PIN data is copied into both responses, so whichever request is active publishes
                // it. The KSN and the PIN block become hex strings.
                var pinData = PINDataBuilder.GetPINData(deviceType, data.ByteArray);
                panResponse.KSN = pinData.KSN.ByteArrayToHexString();
                panResponse.PINBlock = pinData.PINBlock.ByteArrayToHexString();
                panResponse.Format = pinData.Format;
                panResponse.EncryptionType = pinData.EncryptionType;

                pinResponse.KSN = pinData.KSN.ByteArrayToHexString();
                pinResponse.PINBlock = pinData.PINBlock.ByteArrayToHexString();
                pinResponse.Format = pinData.Format;
                pinResponse.EncryptionType = pinData.EncryptionType;

                // On TDYNAMO, receiving PIN data marks the session End, so MakeResponse publishes
                // the PIN response as Data rather than Start.
                if (deviceType == DeviceType.MTDEVICE_TYPE_TDYNAMO)
                {
                    sessionState = PINSessionState.End;
                }

                // The message depends on whether a PAN request is present, not on whether PAN data
                // arrived.
                MakeResponse(true, panRequest != null ? "PAN and PIN received" : "PIN received");
            }

            if (eventType == EventType.MTUSDK_EVENT_FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);

                DeviceFeature deviceFeature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);

                switch (status)
                {
                    case FeatureStatus.Ok:
                        {
                            MakeResponse(true, data.StringValue);
                            break;
                        }
                    case FeatureStatus.Error:
                    case FeatureStatus.NoChange:
                    case FeatureStatus.Cancel:
                    case FeatureStatus.Timeout:
                        {
                            MakeResponse(false, data.StringValue);
                            break;
                        }
                }
            }

            if (eventType == EventType.MTUSDK_EVENT_OPERATION_STATUS)
            {
                MTUSDKNET.OperationStatus statusCode = OperationStatusBuilder.GetStatusCode(data.StringValue);
                switch (statusCode)
                {
                    // A Start status marks the session Started again without publishing anything.
                    case MTUSDKNET.OperationStatus.Start:
                        {
                            sessionState = PINSessionState.Started;
                            break;
                        }
                    case MTUSDKNET.OperationStatus.Error:
                        {
                            MakeResponse(false, data.StringValue);
                            break;
                        }
                    // The End status produces a success response. If an end request is attached,
                    // the session is first marked End, so the end response carries that state.
                    case MTUSDKNET.OperationStatus.End:
                        {
                            if (endRequest != null)
                            {
                                sessionState = PINSessionState.End;
                            }
                            MakeResponse(true, "PIN Session End");
                            break;
                        }
                }
            }
        }
    }
}
