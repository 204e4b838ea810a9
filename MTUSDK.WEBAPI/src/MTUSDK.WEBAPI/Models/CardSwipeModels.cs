/*
 * Declares the response to a card swipe. It holds the device ID, a success flag with message, the
 * swiped card's fields as this namespace's MTPPSCRACardInfo, and extra output as key-value pairs.
 */
using SOLRILIO.WEBAPI;
using MTUSDK.WEBAPI.Models;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class CardSwipeResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public MTPPSCRACardInfo CardSwipeOutput { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
    }
}
