/*
 * Declares the EMV tag request and its response. The request combines tag selection (transaction
 * type, tag type, operation, DataBase and data) with flags for closing the device, ending the
 * session and opening a new connection. The response returns a tag operation status byte and tag
 * data as a MTPPSCRAEMVTagInfo.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //RequestEMVTags
    [DataContract]
    public class RequestEMVTagsRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;

        [DataMember]
        public RequestType RequestType { get; set; }
        /// <summary>
        /// TransactionType and DataBase are bytes, 0 to 255, while TagType and TagOperation are
        /// ints.
        /// </summary>
        [DataMember]
        public byte TransactionType { get; set; } = 0;
        [DataMember]
        public int TagType { get; set; } = 0;
        [DataMember]
        public int TagOperation { get; set; } = 0;
        [DataMember]
        public byte DataBase { get; set; } = 0;
        [DataMember]
        public string Data { get; set; } = null;
        /// <summary>
        /// Free-form extra input as key-value pairs, null when not given.
        /// </summary>
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalRequestData { get; set; } = null;
        [DataMember]
        public bool CloseDevice { get; set; } = false;
        [DataMember]
        public int WaitBeforeEndSession { get; set; }
        [DataMember]
        public bool EndSession { get; set; } = false;
        [DataMember]
        public int EndSessionDisplayMessage { get; set; } = 0;
        [DataMember]
        public bool CreateNewConnection { get; set; }
    }
    /// <summary>
    /// A plain class with public fields and no DataContract attribute, declared here and used as
    /// EMVTagOutput below.
    /// </summary>
    public class MTPPSCRAEMVTagInfo
    {
        public byte EMVTagOperationStatus;
        public string EMVTagData;
    }
    [DataContract]
    public class RequestEMVTagsResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public MTPPSCRAEMVTagInfo EMVTagOutput { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; } = null;
    }
}
