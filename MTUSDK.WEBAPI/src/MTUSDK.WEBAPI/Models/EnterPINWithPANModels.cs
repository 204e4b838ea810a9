/*
 * Declares the request for PIN entry against a given PAN, with length limits, tone, format and
 * option settings. Its response derives from PINData and adds device ID, success flag, message,
 * the local MTPPSCRAPINInfo output and the PIN session state.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //EnterPINWithPAN

    [DataContract]
    public class EnterPINWithPANRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;
        [DataMember]
        public int PINMode { get; set; } = 0;
        [DataMember]
        public int MaxPINLength { get; set; }
        [DataMember]
        public int MinPINLength { get; set; }
        [DataMember]
        public int Tones { get; set; } = 0;
        [DataMember]
        public string PAN { get; set; } = null;
        [DataMember]
        public int Format { get; set; } = 0;
        [DataMember]
        public int Options { get; set; } = 0;

    }


    /// <summary>
    /// Being a PINData, this response also converts implicitly to the SOLRILIO MTPPSCRAPINInfo
    /// string form.
    /// </summary>
    [DataContract]
    public class EnterPINWithPANResponse : PINData
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public MTPPSCRAPINInfo PINOutput { get; set; }
        [DataMember]
        public PINSessionState State { get; set; }
    }
}
