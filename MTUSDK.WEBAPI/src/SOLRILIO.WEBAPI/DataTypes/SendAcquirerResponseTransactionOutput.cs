/*
 * Serializable transaction result holding type and status enums, an integer status, and batch data
 * as text and raw bytes. It also holds a KSN, serial number, encryption type and merchant data
 * strings.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;
using System.Runtime.Serialization;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class SendAcquirerResponseTransactionOutput
    {
        /// <summary>
        /// TransactionType and TransactionStatus are public fields, not properties; DataMember
        /// serializes fields too.
        /// </summary>
        [DataMember]
        public SmartCardTransactionType TransactionType;
        [DataMember]
        public PPSCRAEMVTransactionStatus TransactionStatus;
        [DataMember]
        public int OperationStatus { get; set; }

        [DataMember]
        public string BatchData { get; set; }
        /// <summary>
        /// Byte arrays appear as base64 in XML data contracts and as number arrays in DataContract
        /// JSON.
        /// </summary>
        [DataMember]
        public byte[] RawBatchData { get; set; }
        [DataMember]
        public string KSN { get; set; }
        [DataMember]
        public string DeviceSerialNumber { get; set; }
        [DataMember]
        public string EncryptionType { get; set; }
        [DataMember]
        public string MerchantData { get; set; }
    }
}
