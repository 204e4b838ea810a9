/*
 * Defines the serializable request for a smart card transaction and two helpers that turn
 * payment-method input into PaymentMethod values. One helper reads names from the PaymentMethods
 * array; the other reads bit flags from an integer such as CardType. Both collect results in a
 * HashSet, so each method appears at most once. Several members carry Required validation
 * attributes with custom messages.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class SmartCardRequest
    {
        /// <summary>
        /// AllowEmptyStrings is true, so an empty DeviceID passes the Required check and only null
        /// fails it.
        /// </summary>
        [DataMember]
        [Required(AllowEmptyStrings = true, ErrorMessage = "DeviceID is required")]
        public string DeviceID { get; set; }
        /// <summary>
        /// Required on an array only rejects null, so an empty array passes validation here. The
        /// string-array GetPaymentMethods then throws on it.
        /// </summary>
        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "PaymentMethods is required")]
        public string[] PaymentMethods { get; set; }
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        [Required(ErrorMessage = "TransactionType is required")]
        public int TransactionType { get; set; }
        [DataMember]
        [Required(ErrorMessage = "Amount is required")]
        public decimal Amount { get; set; }
        [DataMember]
        public string AdditionalTags { get; set; }
        [DataMember]
        public int CardType { get; set; }
        [DataMember]
        public int ConfirmationWaitTime { get; set; }
        [DataMember]
        public int PINEntryWaitTime { get; set; }
        [DataMember]
        public int Tones { get; set; }
        [DataMember]
        public int Options { get; set; }
        /// <summary>
        /// Nullable, so a request without a cash-back amount keeps null rather than 0.
        /// </summary>
        [DataMember]
        public decimal? CashBack { get; set; }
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
        [DataMember]
        [Required(ErrorMessage = "QwickChipMode is required")]
        public bool QwickChipMode { get; set; }
        [DataMember]
        public int EndSessionDisplayMessage { get; set; }
        [DataMember]
        public int DefaultMessageDisplay { get; set; }

        /// <summary>
        /// Matches each name without regard to case by calling ToUpper and comparing with MSR,
        /// CONTACT and CONTACTLESS. For example, ["msr","Contact","MSR"] yields MagneticStripe and
        /// ContactIntegratedCircuitCard, with the duplicate MSR collapsed by the set.
        /// </summary>
        internal static PaymentMethod[] GetPaymentMethods(string[] Payments)
        {
            HashSet<PaymentMethod> paymentMethods = new HashSet<PaymentMethod>();

            // A null or empty list throws InvalidDataContractException before any name is checked.
            if(Payments == null || Payments.Length < 1)
                throw new InvalidDataContractException("Need payment methods like \"[MSR,Contact,Contactless]\" ");


           // Any name outside the three accepted ones throws NotSupportedException, so one bad
           // entry rejects the whole list.
           foreach(string pm in Payments)
            {
                if (pm.ToUpper() == "MSR")
                {
                    paymentMethods.Add(PaymentMethod.MagneticStripe);
                }
                else if(pm.ToUpper() == "CONTACT")
                {
                    paymentMethods.Add(PaymentMethod.ContactIntegratedCircuitCard);
                }
                else if(pm.ToUpper() == "CONTACTLESS")
                {
                    paymentMethods.Add(PaymentMethod.ContactlessIntegratedCircuitCard);
                }
                 else 
                    throw new System.NotSupportedException(pm + " is not supported");
            }

            return paymentMethods.ToArray();
        }

        /// <summary>
        /// Treats cardType as a bit mask and adds each method whose enum bits are all set in it.
        /// For example, a mask combining MagneticStripe and ContactlessIntegratedCircuitCard
        /// returns those two. Zero or unrelated bits give an empty array, not an exception.
        /// </summary>
        internal static PaymentMethod[] GetPaymentMethods(int cardType)
        {
            HashSet<PaymentMethod> paymentMethods = new HashSet<PaymentMethod>();
            if ((cardType & (int)PaymentMethod.MagneticStripe) == (int)PaymentMethod.MagneticStripe)
                paymentMethods.Add(PaymentMethod.MagneticStripe);
            if ((cardType & (int)PaymentMethod.ContactIntegratedCircuitCard) == (int)PaymentMethod.ContactIntegratedCircuitCard)
                paymentMethods.Add(PaymentMethod.ContactIntegratedCircuitCard);
            if ((cardType & (int)PaymentMethod.ContactlessIntegratedCircuitCard) == (int)PaymentMethod.ContactlessIntegratedCircuitCard)
                paymentMethods.Add(PaymentMethod.ContactlessIntegratedCircuitCard);

            return paymentMethods.ToArray();
        }
    }
}
