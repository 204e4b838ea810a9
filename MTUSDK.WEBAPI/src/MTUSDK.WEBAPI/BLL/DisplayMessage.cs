/*
 * Asks a connected device to show a message chosen by ID and reports the outcome through the
 * shared business-logic state. The constructor sets the response's device ID and the display name.
 * Start connects, subscribes this object to all device events and sends the display command,
 * reporting failure at once if the command is refused. Later results arrive through OnEvent, where
 * feature-status and operation-status events become a success or error response via MakeResponse.
 * The finalizer drops the event subscription.
 */
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class DisplayMessage : BasicBusinessLogic, IEventSubscriber
    {
        DisplayMessageRequest Request;
        private DeviceType deviceType;
        DisplayMessageResponse response = new DisplayMessageResponse();


        public DisplayMessage(IDevice device, DisplayMessageRequest request)
        : base(device)
        {
            Request = request;
            // A blank or whitespace DeviceID in the request falls back to the device's own name.
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;

            Name = string.Format("Display Message ({0})", Request.MessageID);
            deviceType = Device.getConnectionInfo().getDeviceType();
        }


        ~DisplayMessage()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { /* class destructor. Exceptions here are irrelevant */ }
        }


        /// <summary>
        /// Every outcome goes through here: success maps to the Data state and failure to Error,
        /// and the same response object is passed on each time.
        /// </summary>
        private void MakeResponse(bool success, string message)
        {
            response.ResultStatus = success;
            response.ResultMessage = message;
            UpdateState(success ? BL_State.Data : BL_State.Error, message, response);

        }

        public override void Start()
        {
            Connect();
            // Subscribing before the command is sent lets OnEvent receive the status events that
            // the command produces.
            Device.subscribeAll(this);

            // MessageID and WaitTime are cast to byte, so values above 255 wrap; for example 300
            // becomes 44. A false return ends the operation with an error, while a true return
            // leaves the result to OnEvent.
            if (!Device.getDeviceControl().displayMessage((byte)Request.MessageID, (byte)Request.WaitTime))
            {
                MakeResponse(false, "Failed to start display!");
            }
        }

        public override void Terminate()
        {
            base.Terminate();
        }

       public void OnEvent(EventType eventType, IData data)
        {
            Logger.Log(string.Format("{0}- {1}", eventType, data.StringValue));
            if (eventType == EventType.MTUSDK_EVENT_FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);

                DeviceFeature deviceFeature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);

                switch (status)
                {
                    // Any feature status other than Ok is reported as a failure carrying the raw
                    // event text.
                    case FeatureStatus.Error: case FeatureStatus.NoChange: case FeatureStatus.Cancel: case FeatureStatus.Timeout:
                        {
                             MakeResponse(false, data.StringValue);
                            break;
                        }
                    case FeatureStatus.Ok:
                        {
                            MakeResponse(true, data.StringValue);
                            break;
                        }
                }
            }

            if (eventType == EventType.MTUSDK_EVENT_OPERATION_STATUS)
            {

                MTUSDKNET.OperationStatus statusCode = OperationStatusBuilder.GetStatusCode(data.StringValue);
                switch (statusCode)
                {
                    // Start needs no response, because the outcome comes with a later Error or End
                    // status.
                    case MTUSDKNET.OperationStatus.Start:
                        {
                            break;
                        }
                    case MTUSDKNET.OperationStatus.Error:
                        {
                             MakeResponse(false, data.StringValue);
                            break;
                        }
                    case MTUSDKNET.OperationStatus.End:
                        {
                            // With a wait time of zero, the End status itself completes the
                            // request. With a nonzero wait time this case publishes nothing.
                            if (Request.WaitTime == 0)
                            {
                                MakeResponse(true, data.StringValue);
                            }
                            break;
                        }
                }
            }
        }
    }
}
