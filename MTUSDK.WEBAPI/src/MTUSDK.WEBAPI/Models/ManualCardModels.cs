/*
 * Declares the manual card entry request, with device, wait time, amount, mode and beep settings.
 * Its response returns a data blob, the entered card as the local MTPPSCRACardInfo, a status code
 * and extra output pairs.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace MTUSDK.WEBAPI.Models
{
    //ManualCard

    [DataContract]
    public class ManualCardRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;
        /// <summary>
        /// Amount is a decimal, so exact base-10 values such as 12.34 keep their digits.
        /// </summary>
        [DataMember]
        public decimal Amount { get; set; } = 0;
        [DataMember]
        public int Mode { get; set; } = 0;
        [DataMember]
        public int Beep { get; set; } = 0;
    }

    [DataContract]
    public class ManualCardResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public string DataBlob { get; set; } = null;
        [DataMember]
        public MTPPSCRACardInfo CardManualOutput { get; set; }
        [DataMember]
        public int StatusCode { get; set; } = 0;
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; } = null;
    }
}
