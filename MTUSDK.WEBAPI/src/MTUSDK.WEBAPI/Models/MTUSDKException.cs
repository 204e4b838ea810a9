/*
 * Builds a serializable error record stamped with the current UTC time and holding the given
 * key-value data as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class MTUSDKException
    {
        [DataMember]
        public string TransactionUTCTimestamp { get; set; }
        [DataMember]
        public KeyValuePair<String, String>[] AdditionalData { get; set; }

        public MTUSDKException(IEnumerable<KeyValuePair<String, String>> Data)
        {
            this.TransactionUTCTimestamp = DateTime.UtcNow.ToString("u");
            // ToArray copies the sequence now, so later changes to the source don't show; a null
            // Data throws ArgumentNullException.
            this.AdditionalData = Data.ToArray();
        }
    }
}
