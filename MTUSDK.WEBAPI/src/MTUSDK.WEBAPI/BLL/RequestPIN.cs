/*
 * Collects an encrypted PIN from a device and returns it through the shared business-logic state.
 * Start connects, subscribes and sends a PIN request built from the request's wait time, display
 * mode, length limits, tones, format and PAN. OnEvent ends with success when PIN data arrives. It
 * ends with failure on a failing feature status or an operation error, and feature statuses also
 * record an operation status code. On MPPSCRA devices a fixed closing PIN request is sent both
 * when PIN data arrives and on Terminate.
 */
using MagTek;
using MTUSDK.WEBAPI.Helper;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class RequestPIN : BasicBusinessLogic, IEventSubscriber
    {
        EnterPINRequest Request;
        EnterPINResponse response = new EnterPINResponse();
        DeviceType deviceType = DeviceType.UNKNOWN;

        public RequestPIN(IDevice device, EnterPINRequest request) : base(device)
        {
            Request = request;

            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            // PINOutput is created up front, so the PIN-data handler can write the raw hex into it
            // without a null check.
            response.PINOutput = new MTPPSCRAPINInfo();

            Name = "Request PIN";

            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~RequestPIN()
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
            // ResultStatus mirrors the flag, and the flag selects End or Error.
            UpdateState(success ? BL_State.End : BL_State.Error, message, response);
        }
         

        public override void Start()
        {
            Connect();

            Device.subscribeAll(this);

            // Each request field is cast straight to byte, and a null or blank PAN is sent as an
            // empty string.
            if (!Device.requestPIN(
                new PINRequest(
                    (byte)Request.WaitTime,// Wait Time (Second)
                    (byte)Request.PINMode,//Display Message 1 - Processing, 2 - Enter PIN
                    (byte)Request.MinPINLength,
                    (byte)Request.MaxPINLength,
                    (byte)Request.Tones, 
                    (byte)Request.Format,//PIN Output Format 0 - PIN Only, 
                    string.IsNullOrWhiteSpace(Request.PAN) ? "" : Request.PAN//PAN for PIN Output Format
                )))
            {
                // A false return fails at once; otherwise completion waits for PIN data or an
                // error event.
                MakeResponse(false, "Failed to start PIN request!");
            }
        }

        public override void Terminate()
        {
            if (deviceType == DeviceType.MPPSCRA) //If msr swiped msr cancel is required 
            {
                // On MPPSCRA a zero-wait PIN request with display code 0xff and output format 1
                // goes out before the base teardown; the PIN-data handler sends the same request.
                Device.requestPIN(new PINRequest(
                    (byte)0,// Wait Time (Second)
                    (byte)0xff,//Display Message 1 - clear msr and pin, 2 - Enter PIN
                    (byte)4,
                    (byte)12,
                    (byte)0,
                    (byte)0x01,//PIN Output Format 1
                    ""
                    ));
            }
            base.Terminate();
        }

        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.PIN_DATA)
            {
                if (deviceType == DeviceType.MPPSCRA) //If msr swiped msr cancel is required 
                {
                    // The same closing request is sent before the PIN data is parsed, so it goes
                    // out even if parsing later throws.
                    Device.requestPIN(new PINRequest(
                    (byte)0,// Wait Time (Second)
                    (byte)0xff,//Display Message 1 - clear msr and pin, 2 - Enter PIN
                    (byte)4,
                    (byte)12,
                    (byte)0,
                    (byte)0x01,//PIN Output Format 1
                    ""
                    ));
                }
                // The raw payload is kept as hex in PINOutput as well as in the parsed KSN, PIN
                // block, format and encryption fields.
                response.PINOutput.PINData = utils.ByteArrayToHexString(data.ByteArray);

                MTUSDKNET.PINData pinGroup = PINDataBuilder.GetPINData(deviceType, data.ByteArray);
                response.KSN = utils.ByteArrayToHexString(pinGroup.KSN);
                response.PINBlock = utils.ByteArrayToHexString(pinGroup.PINBlock);
                response.Format = pinGroup.Format;
                response.EncryptionType = pinGroup.EncryptionType;
                MakeResponse(true, "pin received");
            }
            else if (eventType == EventType.FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);

                DeviceFeature feature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus Status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);

                // OperationStatus is updated on every feature status, not only on failures, so the
                // latest status wins.
                response.OperationStatus = DynaPro.GetOpStatus(Status);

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
                    // An operation error sets the fixed code 128 over any feature-derived value
                    // before failing.
                    response.OperationStatus = 128;
                    MakeResponse(false, data.StringValue);
                }
            }
        }
    }
}
