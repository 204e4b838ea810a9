/*
 * Serializable result of a card transaction holding type and status enums, a data kind and card
 * brand details. ARQC and batch payloads each come as text and raw bytes, with separate padding
 * counts and data strings. It also holds key and device strings, track and service details,
 * cardholder data and an integer approval status.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;
using System.Runtime.Serialization;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class SmartCardTransactionOutput
    {
        /// <summary>
        /// Public fields rather than properties; DataMember serializes both kinds.
        /// </summary>
        [DataMember]
        public SmartCardTransactionType TransactionType;
        [DataMember]
        public PPSCRAEMVTransactionStatus TransactionStatus;
        [DataMember]
        public int OperationStatus { get; set; }
        [DataMember]
        public SmartCardDataType DataType { get; set; }
        [DataMember]
        public string ApplicationIdentifier { get; set; }
        [DataMember]
        public string CardBrand { get; set; }
        /// <summary>
        /// ARQC and batch payloads each appear twice, as strings here and as byte arrays below; no
        /// member keeps them consistent.
        /// </summary>
        [DataMember]
        public string ARQCData { get; set; }
        [DataMember]
        public string BatchData { get; set; }
        [DataMember]
        public byte[] RawARQCData { get; set; }
        [DataMember]
        public byte[] RawBatchData { get; set; }
        [DataMember]
        public string KSN { get; set; }
        [DataMember]
        public string DeviceSerialNumber { get; set; }
        [DataMember]
        public string EncryptionType { get; set; }
        [DataMember]
        public int NumberOfPaddedBytes { get; set; }
        /// <summary>
        /// Counterpart of NumberOfPaddedBytes for the batch payload.
        /// </summary>
        [DataMember]
        public int NumberOfPaddedBytesForBatch { get; set; }
        [DataMember]
        public string EMVSREDData { get; set; }
        [DataMember]
        public string EMVSREDDataForBatch { get; set; }
        [DataMember]
        public string MerchantData { get; set; }
        [DataMember]
        public string FallbackIndicator { get; set; }
        [DataMember]
        public string MaskedICCTrack2 { get; set; }
        [DataMember]
        public string ServiceCode { get; set; }
        /// <summary>
        /// Blank lines after these attributes do not detach them from the properties below.
        /// </summary>
        [DataMember]

        public string CardHolderName { get; set; }
        [DataMember]

        public string CardType { get; set; }
        /// <summary>
        /// An int here, while the send-acquirer request carries approval status as a byte.
        /// </summary>
        [DataMember]
        public int ApprovalStatus { get; set; }
    }
}
