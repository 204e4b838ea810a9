using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    /// <summary>
    /// Each property name is its wire name because no DataMember name is given, so renaming a
    /// property breaks existing callers.
    /// </summary>
    [DataContract]
    public class RequestEMVTagsRequest
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public int WaitTime { get; set; }

        [DataMember]
        public RequestType RequestType { get; set; }

        /// <summary>
        /// Byte-typed like DataBase, so only values 0 through 255 can be carried.
        /// </summary>
        [DataMember]
        public byte TransactionType { get; set; }

        /// <summary>
        /// 0	Data object list
        /// 1	Certificates
        /// </summary>
        [DataMember]
        public int TagType { get; set; }

        /// <summary>
        ///0	Retrieve tags for borrowed DOL (DOL defined by current params, but actual transaction happened with a different dol)
        ///1	Retrieve tags  for the list of DOL required for the chosen transaction types
        /// </summary>
        [DataMember]
        public int TagOperation { get; set; }

        /// <summary>
        /// If Tag Type is 0xE1 these will have different meaning
        /// If Tag Type is 0x00 
        ///0:	mixed; 
        ///1:	emv contact
        ///2:	emv contactless
        /// </summary>
        [DataMember]
        public byte DataBase { get; set; }
        /// <summary>
        /// Null when omitted, as are DeviceID and AdditionalRequestData.
        /// </summary>
        [DataMember]
        public string Data { get; set; }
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
}
