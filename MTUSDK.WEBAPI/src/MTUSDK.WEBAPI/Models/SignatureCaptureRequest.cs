/*
 * Defines the serializable request and response for signature capture. The request holds wait
 * time, tones and options, plus extra pairs and end-of-session controls. The response reports a
 * status and message and nests an MTPPSCRASignatureInfo holding a status byte and raw signature
 * bytes. It can also return extra output pairs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class SignatureCaptureRequest
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        public int Tones { get; set; }
        [DataMember]
        public int Options { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalRequestData { get; set; }
        [DataMember]
        public bool CloseDevice { get; set; }
        [DataMember]
        public int WaitBeforeEndSession { get; set; }
        [DataMember]
        public bool EndSession { get; set; }
        [DataMember]
        public int EndSessionDisplayMessage { get; set; }
        [DataMember]
        public bool CreateNewConnection { get; set; }
    }
    /// <summary>
    /// Unlike the types around it, this one has no DataContract attribute, and it exposes its two
    /// values as public fields rather than properties.
    /// </summary>
    public class MTPPSCRASignatureInfo
    {
        public byte SignatureOperationStatus;
        public byte[] SignatureData;
    }
    [DataContract]
    public class SignatureCaptureResponse
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }
        [DataMember]
        public MTPPSCRASignatureInfo SignatureOutput { get; set; }
        /// <summary>
        /// Extra output as an array of key-value pairs, so keys may repeat.
        /// </summary>
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
    }
}
