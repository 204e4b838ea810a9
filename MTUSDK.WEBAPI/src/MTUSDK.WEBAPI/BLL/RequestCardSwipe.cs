/*
 * Runs a swipe-only transaction on a TDYNAMO device and returns the decoded card data. Start
 * refuses other device types, connects, subscribes to device events and starts a transaction
 * limited to swiped cards. OnEvent then decodes transaction data into the response's card output,
 * and turns feature-status and operation-error events into failure responses. Both the success and
 * feature-status paths can end the device session afterwards. The card output object is created in
 * the constructor and filled by the decoder.
 */
using MagTek;
using MTUSDK.WEBAPI.Helper;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class RequestCardSwipe : BasicBusinessLogic, IEventSubscriber
    {
        CardSwipeRequest Request;
        private DeviceType deviceType;
        CardSwipeResponse response = new CardSwipeResponse();

        public RequestCardSwipe(IDevice device, CardSwipeRequest request)
        : base(device)
        {
            Request = request;
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            // The output object is created up front because both transaction decoding and status
            // handling write into it.
            response.CardSwipeOutput = new Models.MTPPSCRACardInfo();
            Name = "Request Card Swipe";
            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~RequestCardSwipe()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { /* class destructor. Exceptions here are irrelevant */ }
        }

        private void MakeResponse(bool success, string message)
        {
            response.ResultStatus = success;
            response.ResultMessage = message;

            UpdateState(success ? BL_State.Data : BL_State.Error, message, response);

        }

        public override void Start()
        {
            if (deviceType != DeviceType.MTDEVICE_TYPE_TDYNAMO)
            {
                MakeResponse(false, Name + " - " + Device.Name + " doesn't support this function!");
                return;
            }

            Connect();
            Device.subscribeAll(this);

            // The wait time is cast to byte and swipe is the only payment method; the remaining
            // arguments are fixed.
            var transaction = new Transaction((byte)Request.WaitTime, new System.Collections.Generic.List<PaymentMethod>() { PaymentMethod.Swiped }, "0", "0", false, false, 0);
            if (!Device.startTransaction(transaction))
            {
                MakeResponse(false, "Failed to start card swipe!");        
                return;
            }
        }

        public override void Terminate()
        {
            base.Terminate();
        }


        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.MTUSDK_EVENT_TRANSACTION)
            {
                // The decoder takes the output by ref, so it may fill the existing object or
                // replace it; the result is stored back either way.
                var result = response.CardSwipeOutput;
                DynaPro.GetCardData(data.ByteArray, ref result);
                response.CardSwipeOutput = result;

                MakeResponse(true, "card data received");
                // When the request asks for it, the device session is ended after the data has
                // been published, using the request's display message cast to byte.
                if (Request.EndSession)
                {
                    DynaPro.EndSession(Device, (byte)Request.EndSessionDisplayMessage);
                }
            }
            if (eventType == EventType.MTUSDK_EVENT_FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);
                DeviceFeature deviceFeature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);

                switch (status)
                {
                    // Every listed feature status, Ok included, is reported as a failure with the
                    // status mapped into CardOperationStatus. Card data is published as a success
                    // only from the transaction event.
                    case FeatureStatus.Error: case FeatureStatus.Ok: case FeatureStatus.NoChange:
                    case FeatureStatus.Cancel: case FeatureStatus.Timeout:
                        {
                            response.CardSwipeOutput.CardOperationStatus = DynaPro.GetOpStatus(status);
                            MakeResponse(false, data.StringValue);
                            if (Request.EndSession)
                            {
                                DynaPro.EndSession(Device, (byte)Request.EndSessionDisplayMessage);
                            }
                            break;
                        }
                }
            }
            if (eventType == EventType.MTUSDK_EVENT_OPERATION_STATUS)
            {
                MTUSDKNET.OperationStatus statusCode = OperationStatusBuilder.GetStatusCode(data.StringValue);
                switch (statusCode)
                {
                    // Only the Error operation status produces a response; other statuses are
                    // ignored.
                    case MTUSDKNET.OperationStatus.Error:
                        {
                            MakeResponse(false, data.StringValue);
                            break;
                        }
                }
            }
        }
    }
}
