/*
 * Serializable response wrapping one SendAcquirerResponseTransactionOutput, null when unset.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestSendAcquirerResponseResponse
    {
        [DataMember]
        public SendAcquirerResponseTransactionOutput TransactionOutput { get; set; }
    }
}
