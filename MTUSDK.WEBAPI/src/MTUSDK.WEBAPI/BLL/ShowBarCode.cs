/*
 * Shows a QR code on a PP_SCRA device and reports the outcome through the base class's state
 * updates. Start rejects other device types, connects if needed, subscribes for device events,
 * builds a barcode request from the ShowBarCodeRequest with default colors and sends it. A false
 * return from the device sets Error at once. Otherwise the result arrives later through OnEvent:
 * feature SUCCESS ends the flow, while failure, cancel, timeout or error statuses, or an operation
 * status of ERROR, set Error. Dispose and the finalizer both unsubscribe from the device.
 */
using System.Text;
using System.Threading;
using MTUSDKNET;
using MTUSDK.WEBAPI.Models;

namespace MTUSDK.WEBAPI.BLL
{
    public class ShowBarCode : BasicBusinessLogic, IEventSubscriber
    {
        private ShowBarCodeRequest Request;
        private DeviceType deviceType;
        private ShowBarCodeResponse response = new ShowBarCodeResponse();

        public ShowBarCode(IDevice device, ShowBarCodeRequest request) : base(device)
        {
            Request = request;
            // When the request gives no device ID, the device's own name is used, so the response
            // always names a device.
            response.DeviceID = (string.IsNullOrWhiteSpace(request.DeviceID)) ? Device.Name : request.DeviceID;
            Name = "Show Barcode";
            // Read once here, so Start can reject a device that is not PP_SCRA before touching the
            // connection.
            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~ShowBarCode()
        {
            try { Device?.unsubscribeAll(this); } catch { }
        }

        /// <summary>
        /// Every outcome goes through here: the response fields are set first so the object passed
        /// to UpdateState already carries them; success maps to End and failure to Error.
        /// </summary>
        void MakeResponse(bool success, string message)
        {
            response.ResultStatus = success;
            response.ResultMessage = message;
            UpdateState((success) ? BL_State.End : BL_State.Error, message, response);
        }

        public override void Start()
        {
            if (deviceType != DeviceType.PP_SCRA)
            {
                MakeResponse(false, Name + " - " + Device.Name + " doesn't support this function!");
                return;
            }

            if (IsConnected())
            {
                Logger.Log(Device.Name + " Already connected!");
                // Subscribing before the barcode is sent lets status events from the device reach
                // OnEvent.
                Device.subscribeAll(this);
            }
            else
            {
                Logger.Log(Device.Name + " is connecting! Will wait for 2 seconds for device ready to show!");
                Connect();
                Device.subscribeAll(this);
                Thread.Sleep(2000);
            }

            byte[] messageBytes = Encoding.UTF8.GetBytes(Request.Message);
            MTUSDKNET.BaseData displayText = (string.IsNullOrWhiteSpace(Request.Prompt)) ? null : new BaseData(Request.Prompt);
            // Empty color strings fall back to 000000 for the blocks and FFFFFF for the
            // background.
            byte[] blockColor = (string.IsNullOrWhiteSpace(Request.BlockColor)) ? MagTek.utils.HexStringToByteArray("000000") : MagTek.utils.HexStringToByteArray(Request.BlockColor);
            byte[] backgroundColor = (string.IsNullOrWhiteSpace(Request.BackgroundColor)) ? MagTek.utils.HexStringToByteArray("FFFFFF") : MagTek.utils.HexStringToByteArray(Request.BackgroundColor);
            MTUSDKNET.BarCodeRequest barcodeRequest = new BarCodeRequest(BarCodeType.QRCODE, BarCodeFormat.RAW, messageBytes, blockColor, backgroundColor, 0 /*left*/, 255 /*unchanged*/, 1 /*weight*/, 40 /*level*/);
            bool result = Device.getDeviceControl().showBarCode(barcodeRequest, (byte)Request.WaitTime, displayText);
            // A true return only means the command was accepted; the flow then stays open until
            // OnEvent reports a final status.
            if (!result)
            {
                MakeResponse(false, "Failed to show barcode");
            }
        }

        public override void Terminate()
        {
            base.Terminate();
        }

        public void OnEvent(EventType eventType, IData data)
        {
            Logger.Log($"{GetHashCode()} ShowBarCode -- Event :: {eventType},  -  Data ::  {data.StringValue}");
            if (eventType == EventType.FEATURE_STATUS_UPDATED)
            {
                //receipt/signature process started/progress/success/failure/cancel
                Logger.Log("Feature Status - " + data.StringValue);
                DeviceFeature deviceFeature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                // Statuses not listed here, such as started or progress updates, fall to default
                // and leave the state unchanged.
                switch (FeatureStatusBuilder.GetFeatureStatus(data.StringValue))
                {
                    case FeatureStatus.SUCCESS:
                        MakeResponse(true, data.StringValue);
                        break;
                    case FeatureStatus.FAILURE:
                    case FeatureStatus.CANCEL:
                    case FeatureStatus.TIMEOUT:
                    case FeatureStatus.ERROR:
                        MakeResponse(false, data.StringValue);
                        break;
                    default:
                        break;
                }
            }

            // This is checked separately from the feature branch; only an ERROR operation status
            // ends the flow.
            if (eventType == EventType.OPERATION_STATUS_UPDATED)
            {
                MTUSDKNET.OperationStatus operationStatus = OperationStatusBuilder.GetStatusCode(data.StringValue);
                if (operationStatus == MTUSDKNET.OperationStatus.ERROR)
                {
                    MakeResponse(false, data.StringValue);
                }
            }
        }

        public override void Dispose()
        {
            // Unsubscribe failures are swallowed so that base.Dispose still runs.
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { }
            base.Dispose();
        }
    }
}
