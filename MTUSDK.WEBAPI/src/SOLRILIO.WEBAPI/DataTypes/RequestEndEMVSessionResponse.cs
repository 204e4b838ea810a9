/*
 * Serializable response with a success flag and message, plus card presence and device state in
 * the same shape as the device-status response.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
	[DataContract]
	public class RequestEndEMVSessionResponse
	{
		[DataMember]
		public bool ResultStatus { get; set; }
		[DataMember]
		public string ResultMessage { get; set; }
        [DataMember]
        public bool CardPresent { get; set; }
        [DataMember]
        public string DeviceState { get; set; }
    }
}
