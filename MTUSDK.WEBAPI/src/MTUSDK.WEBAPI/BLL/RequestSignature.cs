/*
 * Captures a signature on supported devices and returns the raw signature bytes through the shared
 * business-logic state. Start rejects devices other than MPPSCRA and IDTECH. On the others it
 * connects, waits briefly, subscribes and asks the device for a signature within the request's
 * wait time. OnEvent ends with success on signature data. It ends with failure on failing
 * signature-capture statuses or an operation error. When the request asks for it,
 * DynaPro.EndSession is sent with the requested display message after the outcome.
 */
using MagTek;
using MTUSDK.WEBAPI.Helper;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;
using System.Threading.Tasks ;

namespace MTUSDK.WEBAPI.BLL
{
    public class RequestSignature : BasicBusinessLogic, IEventSubscriber
    {
        SignatureCaptureRequest Request;

        SignatureCaptureResponse response = new SignatureCaptureResponse();

        DeviceType deviceType = DeviceType.UNKNOWN;

        public RequestSignature(IDevice device, SignatureCaptureRequest request) : base(device)
        {
            Request = request;

            // DeviceID falls back to the device name when the request leaves it blank.
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;

            Name = "Request Signature";

            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~RequestSignature()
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
            // Any other device type fails at once, without connecting or subscribing.
            if (deviceType != DeviceType.MPPSCRA && deviceType != DeviceType.IDTECH) //Terminal or Quickchip
            {
                MakeResponse(false, Name + " - " + Device.Name + " doesn't support this function!");
                return;
            }

            Connect();
            // Blocks the calling thread for 300 ms after Connect, before subscribing and starting
            // the capture.
            Task.Delay(300).Wait();

            Device.subscribeAll(this);

            // The wait time is cast to byte; a false return fails the request, otherwise the
            // outcome comes from OnEvent.
            if (!Device.requestSignature((byte)Request.WaitTime))
            {
                MakeResponse(false, "Failed to start signature capture!");
            }
        }

        public override void Terminate()
        {
            base.Terminate();
        }

        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.SIGNATURE_DATA)
            {
                Logger.Log("Signature data arrived : " + data.ByteArray.ByteArrayToHexString());
                // Success output carries status 0x00 and the signature bytes unchanged; the hex
                // form goes only to the log.
                response.SignatureOutput = new MTPPSCRASignatureInfo();
                response.SignatureOutput.SignatureOperationStatus = 0x00;
                response.SignatureOutput.SignatureData = data.ByteArray;
                // The result is published through UpdateState before the session-end command is
                // sent.
                MakeResponse(true, "signature captured");

                if (Request.EndSession)
                {
                    DynaPro.EndSession(Device, (byte)Request.EndSessionDisplayMessage);
                }
            }
            else if (eventType == EventType.FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);

                DeviceFeature feature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus Status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);

                // Only signature-capture statuses are handled; statuses of other features are
                // logged only.
                if (feature == DeviceFeature.SIGNATURE_CAPTURE)
                {
                    switch (Status)
                    {
                        case FeatureStatus.TIME_OUT:
                        case FeatureStatus.CANCEL:
                        case FeatureStatus.ERROR:
                        case FeatureStatus.REMOVED:
                        case FeatureStatus.APDU_ERR:
                            // A failure builds a fresh signature output that holds only the status
                            // code derived from the feature status.
                            response.SignatureOutput = new MTPPSCRASignatureInfo();
                            response.SignatureOutput.SignatureOperationStatus = DynaPro.GetOpStatus(Status);
                            MakeResponse(false, data.StringValue);
                            break;

                        default:
                            break;
                    }

                    // EndSession runs for any status of this feature when the request asks for it,
                    // including statuses that leave the request open.
                    if (Request.EndSession)
                    {
                        DynaPro.EndSession(Device, (byte)Request.EndSessionDisplayMessage);
                    }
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

    }
}
