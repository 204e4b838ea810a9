/*
 * Serializable response wrapping one transaction-output record.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestSmartCardResponse
    {
        [DataMember]
        public SmartCardTransactionOutput TransactionOutput { get; set; }
    }
}
