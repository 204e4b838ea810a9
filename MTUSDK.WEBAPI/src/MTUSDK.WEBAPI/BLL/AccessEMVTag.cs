/*
 * Reads or writes EMV tags on a device with one synchronous call and reports the result as a
 * RequestEMVTagsResponse. Start connects and subscribes this object to device events. On a DynaPro
 * device it then runs the tag request and ends the operation from the returned status; any other
 * device type ends with an error at once. OnEvent can also end the operation, on a failing feature
 * notification or an operation status event.
 */
using MTUSDK.WEBAPI.Helper;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;
using System.Web;

namespace MTUSDK.WEBAPI.BLL
{
    public class AccessEMVTag : BasicBusinessLogic, IEventSubscriber
    {
        private RequestEMVTagsRequest Request;
        private RequestEMVTagsResponse response = new RequestEMVTagsResponse();
        private DeviceType deviceType;

        public AccessEMVTag(IDevice device, RequestEMVTagsRequest request) : base(device)
        {
            Request = request;
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            response.EMVTagOutput = new MTPPSCRAEMVTagInfo();
            Name = "Access EMV Tags";
            // The device type is read once here, and Start branches on this cached value instead
            // of asking the device again.
            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~AccessEMVTag()
        {
            try
            {
                // Unsubscribing here keeps the device from calling into a collected object. Any
                // exception is swallowed, because an exception that escapes a finalizer terminates
                // the process.
                Device?.unsubscribeAll(this);
            }
            catch
            {

            }
        }

        /// <summary>
        /// This is the single exit point: success maps to BL_State.End and failure to
        /// BL_State.Error, and the filled response travels with the state update.
        /// </summary>
        private void MakeResponse(bool success, string message)
        {
            response.ResultStatus = success;
            response.ResultMessage = message;
            UpdateState(success ? BL_State.End : BL_State.Error, message, response);
        }

        public override void Start()
        {
            Connect();
            Device.subscribeAll(this);
            if (deviceType == DeviceType.MTUSDKDYNAPRO)
            {

                DynaPro dynaPro = new DynaPro(Device);
                byte[] dataArray = MagTek.utils.HexStringToByteArray(Request.Data);
                byte[] emvdata;
                // The hex Data string becomes bytes, and their length is passed alongside them.
                // The call returns the device status and hands the tag bytes back through emvdata;
                // a status of 0 counts as success below.
                int status = dynaPro.requestEMVTagsSync(Request.TagType, Request.TagOperation, dataArray, dataArray.Length, Request.DataBase, Request.TransactionType, null, out emvdata);
                // Narrowing to byte keeps only the low 8 bits of the status.
                response.EMVTagOutput.EMVTagOperationStatus = (byte)status;
                response.EMVTagOutput.EMVTagData = MagTek.utils.ByteArrayToHexString(emvdata);

                MakeResponse(status == 0, DynaPro.GetOpStatusString((byte)status));
            }
            else
            {
                MakeResponse(false, Device.Name + " does not support EMV Tags access");
            }
        }

        public override void Terminate()
        {
            base.Terminate();
        }


        public void OnEvent(EventType eventType, IData data)
        {
            Logger.Log(string.Format("{0}- {1}", eventType, data.StringValue));

            if(eventType == EventType.NotificationReceived)
            {
                Logger.Log("Feature Status - " + data.StringValue);
                DeviceFeature feature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus fStatus = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);
                // These five feature statuses end the operation as a failure, with the raw
                // notification text as the message. Any other feature status is only logged.
                if(fStatus== FeatureStatus.NotConfigured || fStatus== FeatureStatus.Unknown || fStatus== FeatureStatus.UnknownWithMessage || fStatus == FeatureStatus.Unsupported || fStatus == FeatureStatus.Disabled)
                {
                    MakeResponse(false, data.StringValue);
                }
            }

            if (eventType == EventType.OperationStatus)
            {
                MTUSDKNET.OperationStatus status = OperationStatusBuilder.GetStatusCode(data.StringValue);

                switch (status)
                {
                    case MTUSDKNET.OperationStatus.Error:
                        MakeResponse(false, data.StringValue);
                        break;

                    case MTUSDKNET.OperationStatus.Success:
                        // With WaitTime 0, a Success status completes the operation. With a
                        // nonzero WaitTime the event changes nothing, and completion comes from
                        // Start.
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
