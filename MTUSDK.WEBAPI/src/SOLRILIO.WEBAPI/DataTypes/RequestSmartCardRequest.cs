using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestSmartCardRequest
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public int CardType { get; set; }
        /// <summary>
        /// Confirmation and PIN entry each have their own wait. Both are zero when omitted.
        /// </summary>
        [DataMember]
        public int ConfirmationWaitTime { get; set; }
        [DataMember]
        public int PINEntryWaitTime { get; set; }
        [DataMember]
        public int Tones { get; set; }
        [DataMember]
        public int Options { get; set; }
        [DataMember]
        public int TransactionType { get; set; }
        /// <summary>
        /// Nullable, so an absent amount stays null instead of reading as zero.
        /// </summary>
        [DataMember]
        public decimal? Amount { get; set; }
        /// <summary>
        /// Also nullable, so a null cash back and a zero cash back stay distinct.
        /// </summary>
        [DataMember]
        public decimal? CashBack { get; set; }
        /// <summary>
        /// Null when omitted.
        /// </summary>
        [DataMember]
        public string Reserved { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalRequestData { get; set; }
        [DataMember]
        public bool CloseDevice { get; set; }
        [DataMember]
        public int WaitBeforeEndSession { get; set; }
        [DataMember]
        public bool EndSession { get; set; }
        [DataMember]
        public bool CreateNewConnection { get; set; }
        /// <summary>
        /// 
        ///Boolean($YN)An indicator that instructs the unit to bypass the qPBOC L1 and attempt to bring the contactless card online prior to cardholder 
        ///verification in certain instances.Typically, the reader checks to see if the qPBOC transaction is qualified as low value where no cardholder verification is required under the U.S kernel rules.
        ///In some cases where mag - stripe data is present on the card, even though the transaction might be qualified as low value, the ARQC is sent on the second tap instead of the first tap.
        ///If we pass(Y) in this parameter we are sure the transaction would take place on the first tap.If the value is set to N the unit will proceed as normal if the transaction is qualified as 
        ///low value no CVM is required, then the ARQC is sent on second tap
        /// 
        /// </summary>
        [DataMember]
        public bool QwickChipMode { get; set; }
        [DataMember]
        public int EndSessionDisplayMessage { get; set; }
        /// <summary>
        /// Zero when omitted, like EndSessionDisplayMessage.
        /// </summary>
        [DataMember]
        public int DefaultMessageDisplay { get; set; }
    }
}
