/*
 * Serializable response wrapping an array of extended transaction records, null when unset.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestSmartCardExResponse
    {
        [DataMember]
        public SmartCardTransactionExOutput[] TransactionOutput { get; set; }
    }
}
