/*
 * Reads a barcode on MPPSCRA devices and returns the parsed, possibly encrypted data through the
 * shared business-logic state. Start rejects other device types, then connects, subscribes and
 * starts the barcode reader with the request's wait time and encryption setting. OnEvent ends with
 * success when barcode data arrives, and with failure on failing feature statuses or an operation
 * error. Both Dispose and the finalizer unsubscribe this object from device events.
 */
using MagTek;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class ScanBarCode : BasicBusinessLogic, IEventSubscriber
    {
        ScanBarCodeRequest Request;

        ScanBarCodeResponse response = new ScanBarCodeResponse();

        DeviceType deviceType = DeviceType.UNKNOWN;

        public ScanBarCode(IDevice device, ScanBarCodeRequest request) : base(device)
        {
            Request = request;

            // DeviceID falls back to the device name when the request leaves it blank.
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;

            Name = "Scan Barcode";

            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~ScanBarCode()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { }
        }

        private void MakeResponse(bool success, string message)
        {
            response.ResultStatus = success;
            response.ResultMessage = message;
            UpdateState(success ? BL_State.End : BL_State.Error, message, response);
        }

        public override void Start()
        {
            // Any device type other than MPPSCRA fails at once, without connecting or subscribing.
            if (deviceType != DeviceType.MPPSCRA) //Terminal?
            {
                MakeResponse(false, Name + " - " + Device.Name + " doesn't support this function!");
                return;
            }

            Connect();

            Device.subscribeAll(this);

            // Wait time and encryption are cast to byte; a false return fails the request,
            // otherwise the outcome comes from OnEvent.
            if (!Device.getDeviceControl().startBarCodeReader((byte)Request.WaitTime, (byte)Request.Encryption))
            {
                MakeResponse(false, "Failed to start card swipe!");
            }
        }

        public override void Terminate()
        {
            base.Terminate();
        }

        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.BARCODE_DATA)
            {
                // The barcode payload is parsed for this device type, and KSN and Data are stored
                // as hex with the encryption flag and type.
                BarCodeData barcode = BarCodeDataBuilder.GetBarCodeData(deviceType, data.ByteArray);
                response.KSN = utils.ByteArrayToHexString(barcode.KSN);
                response.Data = utils.ByteArrayToHexString(barcode.Data);
                response.Encrypted = barcode.Encrypted;
                response.EncryptionType = barcode.EncryptionType;

                MakeResponse(true, "barcode data received");
            }
            else if (eventType == EventType.FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);

                DeviceFeature feature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus Status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);

                // Failure statuses of any feature end the request with the raw status string;
                // other statuses are only logged.
                switch (Status)
                {
                    case FeatureStatus.TIME_OUT:
                    case FeatureStatus.CANCEL:
                    case FeatureStatus.ERROR:
                    case FeatureStatus.REMOVED:
                    case FeatureStatus.APDU_ERR:
                        MakeResponse(false, data.StringValue);
                        break;

                    default:
                        break;
                }
            }
            else if (eventType == EventType.OPERATION_STATUS)
            {
                MTUSDKNET.OperationStatus Status = OperationStatusBuilder.GetStatusCode(data.StringValue);
                if (Status == MTUSDKNET.OperationStatus.OP_ERROR)
                {
                    MakeResponse(false, data.StringValue);
                }
            }
        }

        /// <summary>
        /// Unsubscribes before the base disposal and swallows any exception from doing so.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { }

            base.Dispose();
        }
    }
}
