/*
 * Serializable error payload that does not derive from Exception, so it cannot be thrown; it
 * carries a timestamp string and key/value extras.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class MTPPSCRAException
    {
        /// <summary>
        /// A plain string; no timestamp format is enforced.
        /// </summary>
        [DataMember]
        public string TransactionUTCTimestamp { get; set; }


        [DataMember]
        public KeyValuePair<string, string>[] AdditionalData { get; set; }

    }
}
