/*
 * Lists the available devices of one requested type, or of both TDYNAMO types when no type is
 * given, and publishes the list with an End state. It needs no device, so the base receives null,
 * and all the work happens synchronously in Start.
 */
using System;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class RequestDeviceList : BasicBusinessLogic
    {
        ListDeviceRequest Request;

        public RequestDeviceList(ListDeviceRequest request)
        : base(null)
        {
            Request = request;
            Name = "Request Device List";
        }

        public override void Start()
        {
            var response = new ListDeviceResponse();
            System.Collections.Generic.List<DeviceType> deviceTypes = new System.Collections.Generic.List<DeviceType>();

            try
            {
                // A null request, or one without a device type, searches both types.
                if (Request == null || !Request.DeviceType.HasValue)
                {
                    deviceTypes.Add(DeviceType.MTDEVICE_TYPE_TDYNAMO);
                    deviceTypes.Add(DeviceType.MTDEVICE_TYPE_TDYNAMO_BLUETOOTH);
                }
                else
                {
                    deviceTypes.Add(Request.DeviceType.Value);
                }

                System.Collections.Generic.List<DeviceInfo> devices = new System.Collections.Generic.List<DeviceInfo>();
                foreach (var type in deviceTypes)
                {
                    var deviceList = DeviceManager.getDeviceList(type);
                    // A null or empty result for a type is skipped.
                    if (deviceList != null && deviceList.Length > 0)
                        devices.AddRange(deviceList);
                }

                response.Devices = devices.ToArray();
                UpdateState(BL_State.End, string.Format("{0} devices found!", response.Devices.Length), response);

            }
            catch (Exception exp)
            {
                // An exception still ends the operation with End rather than Error, and publishes
                // an empty list together with the exception message.
                response.Devices = new DeviceInfo[] { };
                UpdateState(BL_State.End, "Exception - " + exp.Message, response);
            }
        }

    }
}
