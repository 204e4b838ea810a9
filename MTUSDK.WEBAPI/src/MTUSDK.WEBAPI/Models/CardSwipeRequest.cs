/*
 * Data-contract model that carries the device ID and the card-swipe options for a swipe request.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class CardSwipeRequest
    {
        /// <summary>
        /// A public field rather than a property, and DataMember serializes it the same way as the
        /// properties.
        /// </summary>
        [DataMember]
        public string DeviceID;

        [DataMember]
        public int WaitTime { get; set; }

        [DataMember]
        public int DisplayMessage { get; set; }

        [DataMember]
        public int Tones { get; set; }

        [DataMember]
        public string FieldSeparator { get; set; }

        /// <summary>
        /// Optional key-value pairs sent along with the request. It may be null when the client
        /// leaves it out.
        /// </summary>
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
