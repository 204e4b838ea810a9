/*
 * Declares the device status request and response; the response converts implicitly to the
 * SOLRILIO RequestDeviceStatusResponse.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //DeviceStatus
    [DataContract]
    public class DeviceStatusRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        public bool CreateNewConnection { get; set; }
    }
    /// <summary>
    /// This attribute applies to DeviceStatusResponse despite the blank line below it.
    /// </summary>
    [DataContract]

    public class DeviceStatusResponse
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool CardPresent { get; set; }
        [DataMember]
        public string DeviceState { get; set; }
        /// <summary>
        /// Only DeviceState and CardPresent are copied, so DeviceID is not carried over; a null s
        /// throws NullReferenceException.
        /// </summary>
        public static implicit operator SOLRILIO.WEBAPI.RequestDeviceStatusResponse(DeviceStatusResponse s)
        {
            return new SOLRILIO.WEBAPI.RequestDeviceStatusResponse
            {
                DeviceState = s.DeviceState,
                CardPresent = s.CardPresent
            };
        }
    }
}
