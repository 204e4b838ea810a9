using MagTek;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    /// <summary>
    /// Asks a TDYNAMO for its status and reports card presence and device state, from the reply or
    /// a later notification.
    /// </summary>
    public class RequestDeviceStatus : BasicBusinessLogic, IEventSubscriber
    {
        DeviceStatusRequest Request;
        private DeviceType deviceType;
        DeviceStatusResponse response = new DeviceStatusResponse();


        public RequestDeviceStatus(IDevice device, DeviceStatusRequest request)
        : base(device)
        {
            Request = request;
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            Name = "Request Status (" + Device.Name + ")";
            deviceType = Device.getConnectionInfo().getDeviceType();
        }


        ~RequestDeviceStatus()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { /* class destructor. Exceptions here are irrelevant */ }
        }

        private void MakeResponse(bool success, string message)
        {
            // The outcome travels only in the BL state and message. The response's own result
            // fields are not set here.
            UpdateState(success ? BL_State.Data : BL_State.Error, message, response);

        }

        public override void Start()
        {
            if (deviceType != DeviceType.MTDEVICE_TYPE_TDYNAMO)
            {
                MakeResponse(false, "Device " + Request.DeviceID + " does not support this function");
                return;
            }

            Connect();
            Device.subscribeAll(this);

            // The send result only says whether the command went out. The status itself arrives as
            // CMD_RESPONSE or RAW_DATA.
            if (!Device.getDeviceControl().send(new BaseData(MagTek.utils.HexStringToByteArray("0108"))))
            {
                MakeResponse(false, "Failed to request device status!");        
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
                if (val.Length > 2)
                {
                    if (val[0] == 0x01)
                    {
                        // A reply starting 0x01 must continue with 0x00 then 0x08, or an error is
                        // reported.
                        if (val[1] != 0x00 || val[2] != 0x08 /* Command ID */)
                        {
                            MakeResponse(false, "Invalid response");
                        }
                    }

                    if (val[0] == 0x20 && val.Length > 6)
                    {
                        // Card presence is bit 0x10 of the seventh byte. The device state is the
                        // second byte in hex, so 0x03 gives "03".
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
                // Unsolicited notifications use the same layout, so later status changes also
                // update the response.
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
