/*
 * Ends the current session or cancels the transaction on a TDYNAMO or TDYNAMO Bluetooth device,
 * and reports the device status that comes back. Start rejects other device types, connects and
 * subscribes to device events. On the wired type it then sends a raw end-session command; on the
 * Bluetooth type it cancels the transaction and reports at once. OnEvent reads command responses
 * and raw notifications, records card presence and the device state byte, and publishes through
 * MakeResponse. Dispose, which the finalizer also runs, drops the event subscription before the
 * base cleanup.
 */
using MagTek;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class EndEMVSession : BasicBusinessLogic, IEventSubscriber
    {
        EndEMVSessionRequest Request;
        EndEMVSessionResponse response = new EndEMVSessionResponse();
        private DeviceType deviceType;

        public EndEMVSession(IDevice device, EndEMVSessionRequest request)
        : base(device)
        {
            Request = request;
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            Name = "Request Status (" + Device.Name + ")";
            deviceType = Device.getConnectionInfo().getDeviceType();
        }
        ~EndEMVSession()
        {
            Dispose();
        }

        public override void Dispose()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { /* class destructor. Exceptions here are irrelevant */ }
            base.Dispose();
        }
        private void MakeResponse(bool success, string message)
        {
            response.ResultStatus = success;
            response.ResultMessage = message;
            Logger.Log(string.Format("EndEMVSession({0}) ->{1},{2}", Device.Name, success, message));
            UpdateState(success ? BL_State.Data : BL_State.Error, message, response);

        }


        public override void Start()
        {
            // Unsupported device types get an error before any connection or subscription.
            if (deviceType != DeviceType.MTDEVICE_TYPE_TDYNAMO && deviceType != DeviceType.MTDEVICE_TYPE_TDYNAMO_BLUETOOTH)
            {
                MakeResponse(false, "Device " + Device.Name + " does not support this function");
                return;
            }
            Connect();
            Device.subscribeAll(this);

            if (deviceType == DeviceType.MTDEVICE_TYPE_TDYNAMO) {
                // The command is the hex text "0102" followed by the display message as two hex
                // digits. For example, EndSessionDisplayMessage 5 gives "010205", which is sent as
                // bytes 01 02 05. A refused send reports failure; otherwise the result comes
                // through OnEvent.
                if (!Device.getDeviceControl().send(new BaseData(MagTek.utils.HexStringToByteArray(string.Format("0102{0:X2}",Request.EndSessionDisplayMessage)))))
                {
                    MakeResponse(false, "Failed to end current session!");        
                }

            } else if(deviceType==DeviceType.MTDEVICE_TYPE_TDYNAMO_BLUETOOTH)
            {

                // The Bluetooth path does not wait for events; the result of the cancel call is
                // the response.
                bool isSucess = Device.cancelTransaction();
                MakeResponse(isSucess, isSucess ? "Transaction is cancelled" : "Cancel transaction failed!");
            }

        }

        public override void Terminate()
        {
            base.Terminate();
        }


        public void OnEvent(EventType eventType, IData data)
        {

            Logger.Log(string.Format("{0}- {1}", eventType, data.StringValue));

            if (eventType == EventType.CMD_RESPONSE)
            {
                var val = data.ByteArray;
                Logger.Log("Response : [" + val.ByteArrayToHexString() + "]");
                // Responses shorter than three bytes are only logged.
                if (val.Length > 2)
                {
                    if (val[0] == 0x01)
                    {
                        // A reply starting with 0x01 must carry 0x00 and 0x02 in its next two
                        // bytes, or it is reported as invalid. A valid reply of this kind
                        // publishes nothing here.
                        if (val[1] != 0x00 || val[2] != 0x02 /* Command ID */)
                        {
                            MakeResponse(false, "Invalid response");
                        }
                    }

                    // A reply starting with 0x20 that has at least seven bytes is a status report.
                    // Bit 0x10 of byte 6 sets CardPresent, and byte 1 becomes a two-digit hex
                    // DeviceState. For example, byte 6 of 0x13 gives true and byte 1 of 0x0A gives
                    // "0A".
                    if (val[0] == 0x20 && val.Length > 6)
                    {
                        response.CardPresent = ((val[6] & 0x10) == 0x10);
                        response.DeviceState = string.Format("{0:X2}", val[1]);
                        MakeResponse(true, "Device status updated - " + val.ByteArrayToHexString());
                        return;
                    }
                }
            }
            else if (eventType == EventType.MTUSDK_EVENT_RAW_DATA)
            {
                var val = data.ByteArray;
                Logger.Log("Notification : [" + val.ByteArrayToHexString() + "]");
                // Unsolicited notifications are read with the same layout as the 0x20 command
                // reply.
                if (val.Length > 2 && val[0] == 0x20 && val.Length > 6)
                {

                    response.CardPresent = ((val[6] & 0x10) == 0x10);
                    response.DeviceState = string.Format("{0:X2}", val[1]);
                    MakeResponse(true, "Device status updated - " + val.ByteArrayToHexString());
                }
            }
          }
    }
}
