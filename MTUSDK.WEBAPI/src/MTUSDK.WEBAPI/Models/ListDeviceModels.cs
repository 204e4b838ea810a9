/*
 * Declares the device list request, whose optional device type is null when not given, and the
 * response holding DeviceInfo entries.
 */
using System;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //ListDevice
    [DataContract]
    public class ListDeviceRequest
    {
        [DataMember]
        public Nullable<MTUSDKNET.DeviceType> DeviceType;
    }
    [DataContract]
    public class ListDeviceResponse
    {
        [DataMember]
        public DeviceInfo[] Devices { get; set; } = null;
    }
}
