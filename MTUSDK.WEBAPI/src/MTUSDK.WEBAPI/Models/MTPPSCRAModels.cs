/*
 * Holds the results of a card read as public fields: lengths and statuses as bytes, and track,
 * encryption and identifying data as strings. It converts implicitly to the SOLRILIO
 * MTPPSCRACardInfo by copying every field by name. This class, not the one from the static import,
 * is what the other models in this namespace mean by MTPPSCRACardInfo.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;

namespace MTUSDK.WEBAPI.Models
{
    public class MTPPSCRACardInfo
    {
        public byte CardOperationStatus;
        public byte CardStatus;
        public byte CardType;

        public byte DataType;
        /// <summary>
        /// Length fields are bytes, so each runs from 0 to 255.
        /// </summary>
        public byte EncryptedMagnePrintLength;

        public byte EncryptedMagnePrintStatus;
        public byte EncryptedTrack1Length;
        public byte EncryptedTrack1Status;
        public byte EncryptedTrack2Length;
        public byte EncryptedTrack2Status;
        public byte EncryptedTrack3Length;
        public byte EncryptedTrack3Status;
        public byte MagStripeStatus;
        public byte PANDataLength;
        public byte Track1Length;
        public byte Track1Status;
        public byte Track2Length;
        public byte Track2Status;
        public byte Track3Length;
        public byte Track3Status;
        /// <summary>
        /// StatusCode is the only int among the numeric fields.
        /// </summary>
        public int StatusCode;
        /// <summary>
        /// Copies all 34 fields one to one, so a new field must be added here too or the conversion
        /// drops it. A null ci throws NullReferenceException.
        /// </summary>
        public static implicit operator SOLRILIO.WEBAPI.MTPPSCRACommon.MTPPSCRACardInfo(MTPPSCRACardInfo ci)
        {
            return new SOLRILIO.WEBAPI.MTPPSCRACommon.MTPPSCRACardInfo
            {
                CardOperationStatus = ci.CardOperationStatus,
                CardData = ci.CardData,
                CardStatus = ci.CardStatus,
                CardType = ci.CardType,
                CBCMAC = ci.CBCMAC,
                StatusCode = ci.StatusCode,
                DataType = ci.DataType,
                EncryptedMagnePrint = ci.EncryptedMagnePrint,
                EncryptedMagnePrintLength = ci.EncryptedMagnePrintLength,
                EncryptedMagnePrintStatus = ci.EncryptedMagnePrintStatus,
                EncryptedTrack1 = ci.EncryptedTrack1,
                EncryptedTrack1Length = ci.EncryptedTrack1Length,
                EncryptedTrack1Status = ci.EncryptedTrack1Status,
                EncryptedTrack2 = ci.EncryptedTrack2,
                EncryptedTrack2Length = ci.EncryptedTrack2Length,
                EncryptedTrack2Status = ci.EncryptedTrack2Status,
                EncryptedTrack3 = ci.EncryptedTrack3,
                EncryptedTrack3Length = ci.EncryptedTrack3Length,
                EncryptedTrack3Status = ci.EncryptedTrack3Status,
                PANData = ci.PANData,
                KSN = ci.KSN,
                MagnePrintStatus = ci.MagnePrintStatus,
                MagStripeStatus = ci.MagStripeStatus,
                TelsaLioSerialNumber = ci.TelsaLioSerialNumber,
                PANDataLength = ci.PANDataLength,
                Track1 = ci.Track1,
                Track1Length = ci.Track1Length,
                Track1Status = ci.Track1Status,
                Track2 = ci.Track2,
                Track2Length = ci.Track2Length,
                Track2Status = ci.Track2Status,
                Track3 = ci.Track3,
                Track3Length = ci.Track3Length,
                Track3Status = ci.Track3Status
            };
        }
        /// <summary>
        /// Starts as string.Empty rather than null; a caller that sets one to null passes the null
        /// through the conversion unchanged.
        /// </summary>
        public string EncryptedMagnePrint = string.Empty;
        public string EncryptedTrack1 = string.Empty;
        public string EncryptedTrack2 = string.Empty;
        public string EncryptedTrack3 = string.Empty;
        public string CardData = string.Empty;
        public string CBCMAC = string.Empty;
        public string KSN = string.Empty;
        public string MagnePrintStatus = string.Empty;
        public string PANData = string.Empty;
        /// <summary>
        /// The name is used as it stands and must match the target member exactly for the copy
        /// above to compile.
        /// </summary>
        public string TelsaLioSerialNumber = string.Empty;
        public string Track1 = string.Empty;
        public string Track2 = string.Empty;
        public string Track3 = string.Empty;
    }
}
