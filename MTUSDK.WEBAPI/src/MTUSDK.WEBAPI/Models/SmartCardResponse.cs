/*
 * Defines the serializable transaction outputs for smart card operations and the response
 * envelopes that carry them. SmartCardTransactionOutput and SmartCardTransactionExOutput have
 * implicit conversions into same-named types in SOLRILIO.WEBAPI, so callers can assign them
 * directly. Enum members cross over by casting their numeric values, which relies on both enums
 * using the same numbers. SmartCardResponse carries at most one output, while SmartCardExResponse
 * carries an array of extended outputs. The conversions differ in null handling: the first two
 * replace null strings with empty ones, and the extended one copies values unchanged.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class SmartCardTransactionOutput
    {
        /// <summary>
        /// TransactionType and TransactionStatus are public fields rather than properties, but
        /// DataMember still serializes them like the rest.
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
        [DataMember]
        public string ARQCData { get; set; }
        [DataMember]
        public string BatchData { get; set; }
        /// <summary>
        /// Raw byte forms kept alongside the string ARQCData and BatchData. The conversions pass
        /// them through without coalescing, so they can reach the target as null.
        /// </summary>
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
        [DataMember]
        public string CardHolderName { get; set; }
        [DataMember]
        public string CardType { get; set; }
        /// <summary>
        /// A plain int that the first conversion copies unchanged, unlike the byte ApprovalStatus
        /// on the acquirer request.
        /// </summary>
        [DataMember]
        public int ApprovalStatus { get; set; }
        
        /// <summary>
        /// Every string is coalesced to an empty string, so the target never gets null text; for
        /// example, a missing KSN arrives as "". ApplicationIdentifier, CardBrand,
        /// NumberOfPaddedBytesForBatch and EMVSREDDataForBatch are not copied by this conversion.
        /// </summary>
        public static implicit operator SOLRILIO.WEBAPI.SmartCardTransactionOutput(SmartCardTransactionOutput s)
        {
            // DataType, TransactionStatus and TransactionType are cast by number. A value with no
            // named match in the target enum still converts without error, because C# enum casts
            // do not check range.
            return new SOLRILIO.WEBAPI.SmartCardTransactionOutput
            {
               DataType = (SOLRILIO.WEBAPI.SmartCardDataType)s.DataType,
               DeviceSerialNumber = s.DeviceSerialNumber??"",
               ARQCData = s.ARQCData??"",
               ServiceCode = s.ServiceCode??"",
               ApprovalStatus = s.ApprovalStatus,
               EMVSREDData = s.EMVSREDData??"",
               KSN = s.KSN??"",
               OperationStatus = s.OperationStatus,
               TransactionStatus = (SOLRILIO.WEBAPI.MTPPSCRACommon.PPSCRAEMVTransactionStatus)s.TransactionStatus,
               BatchData = s.BatchData??"",
               CardHolderName = s.CardHolderName??"",
               CardType = s.CardType??"",
               EncryptionType = s.EncryptionType??"",
               FallbackIndicator = s.FallbackIndicator??"",
               MaskedICCTrack2 = s.MaskedICCTrack2??"",
               MerchantData = s.MerchantData??"",
               NumberOfPaddedBytes = s.NumberOfPaddedBytes,
               RawARQCData = s.RawARQCData,
               RawBatchData = s.RawBatchData,
               TransactionType = (SOLRILIO.WEBAPI.MTPPSCRACommon.SmartCardTransactionType)s.TransactionType
            };
        }

        /// <summary>
        /// Builds the narrower acquirer-response output. It copies only serial number, KSN, the two
        /// statuses, batch data, encryption type, merchant data and transaction type, with the same
        /// null-to-empty rule for strings. Card details, ARQC fields, DataType and padding counts
        /// are dropped. Because two implicit conversions start from this type, the type of the
        /// receiving variable decides which one runs.
        /// </summary>
        public static implicit operator SOLRILIO.WEBAPI.SendAcquirerResponseTransactionOutput(SmartCardTransactionOutput s)
        {
            return new SOLRILIO.WEBAPI.SendAcquirerResponseTransactionOutput
            {
           
                DeviceSerialNumber = s.DeviceSerialNumber ?? "",              
                KSN = s.KSN ?? "",
                OperationStatus = s.OperationStatus,
                TransactionStatus = (SOLRILIO.WEBAPI.MTPPSCRACommon.PPSCRAEMVTransactionStatus)s.TransactionStatus,
                BatchData = s.BatchData ?? "",               
                EncryptionType = s.EncryptionType ?? "",               
                MerchantData = s.MerchantData ?? "",
                RawBatchData = s.RawBatchData,
                TransactionType = (SOLRILIO.WEBAPI.MTPPSCRACommon.SmartCardTransactionType)s.TransactionType
            };
        }
    }
    /// <summary>
    /// Extended output that has one Data and RawData pair in place of separate ARQC and batch
    /// fields. It has no ApprovalStatus or CardBrand.
    /// </summary>
    [DataContract]
    public class SmartCardTransactionExOutput
    {
        [DataMember]
        public SmartCardTransactionType TransactionType;
        [DataMember]
        public PPSCRAEMVTransactionStatus TransactionStatus;
        [DataMember]
        public int OperationStatus { get; set; }
        [DataMember]
        public SmartCardDataType DataType { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public byte[] RawData { get; set; }
        [DataMember]
        public string KSN { get; set; }
        [DataMember]
        public string DeviceSerialNumber { get; set; }
        [DataMember]
        public string EncryptionType { get; set; }
        [DataMember]
        public int NumberOfPaddedBytes { get; set; }
        [DataMember]
        public string EMVSREDData { get; set; }
        [DataMember]
        public string MerchantData { get; set; }
        [DataMember]
        public string FallbackIndicator { get; set; }
        [DataMember]
        public string MaskedICCTrack2 { get; set; }
        [DataMember]
        public string ServiceCode { get; set; }
        [DataMember]
        public string CardHolderName { get; set; }
        [DataMember]
        public string CardType { get; set; }
        [DataMember]
        public string ApplicationIdentifier { get; set; }
        [DataMember]
        public int NumberOfPaddedBytesForBatch { get; set; }
        [DataMember]
        public string EMVSREDDataForBatch { get; set; }

        /// <summary>
        /// Copies all twenty members one to one without null coalescing, so null strings and arrays
        /// stay null in the target. Enums are cast by numeric value, as in the conversions above.
        /// </summary>
        public static implicit operator SOLRILIO.WEBAPI.SmartCardTransactionExOutput(SmartCardTransactionExOutput ext)
        {
            return new SOLRILIO.WEBAPI.SmartCardTransactionExOutput
            {
                Data = ext.Data,
                DataType = (SOLRILIO.WEBAPI.SmartCardDataType)ext.DataType,
                DeviceSerialNumber = ext.DeviceSerialNumber,
                EMVSREDData = ext.EMVSREDData,
                EMVSREDDataForBatch = ext.EMVSREDDataForBatch,
                EncryptionType = ext.EncryptionType,
                ApplicationIdentifier = ext.ApplicationIdentifier,
                CardHolderName = ext.CardHolderName,
                CardType = ext.CardType,
                MaskedICCTrack2 = ext.MaskedICCTrack2,
                FallbackIndicator = ext.FallbackIndicator,
                KSN = ext.KSN,
                MerchantData = ext.MerchantData,
                NumberOfPaddedBytes = ext.NumberOfPaddedBytes,
                NumberOfPaddedBytesForBatch = ext.NumberOfPaddedBytesForBatch,
                OperationStatus = ext.OperationStatus,
                RawData = ext.RawData,
                ServiceCode = ext.ServiceCode,
                TransactionStatus = (SOLRILIO.WEBAPI.MTPPSCRACommon.PPSCRAEMVTransactionStatus)ext.TransactionStatus,
                TransactionType = (SOLRILIO.WEBAPI.MTPPSCRACommon.SmartCardTransactionType)ext.TransactionType
            };
        }
    }



    /// <summary>
    /// DeviceID is a public field while the status members are properties; DataMember serializes
    /// all of them.
    /// </summary>
    [DataContract]
    public class SmartCardResponse
    {
        [DataMember]
        public string DeviceID;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }
        /// <summary>
        /// IsRequired is false, so a payload without TransactionOutput still deserializes and
        /// leaves the field null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public SmartCardTransactionOutput TransactionOutput;
        
    }
    [DataContract]
    public class SmartCardExResponse
    {
        [DataMember]
        public string DeviceID;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }
        /// <summary>
        /// An array rather than a single object, so one response can carry several extended
        /// outputs. Unlike TransactionOutput in SmartCardResponse, it uses the default DataMember
        /// settings.
        /// </summary>
        [DataMember]
        public SmartCardTransactionExOutput [] TransactionOutput;

    }



}
