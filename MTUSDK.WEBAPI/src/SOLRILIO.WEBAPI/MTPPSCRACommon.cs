using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SOLRILIO.WEBAPI
{
    /// <summary>
    /// Data types and conversions shared by the PPSCRA service, its business logic and the device helper
    /// </summary>
    public class MTPPSCRACommon
    {
        /// <summary>
        /// Writes a debug message to the log
        /// </summary>
        public void debugMessage(string message)
        {
            MTUSDK.WEBAPI.Logger.Log(message);
        }

        /// <summary>
        /// Converts bytes to an upper case hex string ("" for null)
        /// </summary>
        public string byteToHex(byte[] data)
        {
            // Output is upper case with no separators, e.g. {0x0A, 0xFF} becomes "0AFF"; an empty
            // array also gives "".
            return data == null ? "" : BitConverter.ToString(data).Replace("-", "");
        }

        /// <summary>
        /// Converts a hex string to bytes
        /// </summary>
        public byte[] hexToByteArray(string hex)
        {
            // An odd length silently drops the last character; a null hex throws.
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                // Either case is accepted; a pair that is not hex throws FormatException.
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return data;
        }

        /// <summary>
        /// Writes up to 12 decimal digits, right aligned, as 6 bytes of BCD (EMV format n12, e.g. an amount in minor units) into data from offset on
        /// </summary>
        /// <returns>false if the value is not a string of at most 12 digits</returns>
        public bool stringTo6Bytes(int offset, string value, ref byte[] data)
        {
            // Validation runs before any write, so on false data is left unchanged. Only ASCII 0-9
            // pass; signs, spaces and other Unicode digits fail. A null value throws.
            if (value.Length > 12 || !value.All(c => c >= '0' && c <= '9'))
            {
                return false;
            }
            // For example, "12345" becomes "000000012345", written as 00 00 00 01 23 45. An empty
            // string writes six zero bytes and returns true.
            string digits = value.PadLeft(12, '0');
            for (int i = 0; i < 6; i++)
            {
                // The first digit of each pair becomes the high nibble. data must hold offset + 6
                // bytes, otherwise this throws IndexOutOfRangeException after writing the bytes
                // that fit.
                data[offset + i] = (byte)(((digits[i * 2] - '0') << 4) | (digits[i * 2 + 1] - '0'));
            }
            return true;
        }

        /// <summary>
        /// Response of the device to a sent command
        /// </summary>
        public class MTPPSCRADeviceResponseData
        {
            public string Data;
            public string WaitForReport;
        }

        /// <summary>
        /// Card data read from a swipe or manual entry
        /// </summary>
        [DataContract]
        public class MTPPSCRACardInfo
        {
            [DataMember] public byte CardOperationStatus;
            [DataMember] public byte CardStatus;
            [DataMember] public byte CardType;
            [DataMember] public byte DataType;
            /// <summary>
            /// Every length field is a byte, so each one caps at 255.
            /// </summary>
            [DataMember] public byte EncryptedMagnePrintLength;
            [DataMember] public byte EncryptedMagnePrintStatus;
            [DataMember] public byte EncryptedTrack1Length;
            [DataMember] public byte EncryptedTrack1Status;
            [DataMember] public byte EncryptedTrack2Length;
            [DataMember] public byte EncryptedTrack2Status;
            [DataMember] public byte EncryptedTrack3Length;
            [DataMember] public byte EncryptedTrack3Status;
            [DataMember] public byte MagStripeStatus;
            [DataMember] public byte PANDataLength;
            [DataMember] public byte Track1Length;
            [DataMember] public byte Track1Status;
            [DataMember] public byte Track2Length;
            [DataMember] public byte Track2Status;
            [DataMember] public byte Track3Length;
            [DataMember] public byte Track3Status;
            [DataMember] public int StatusCode;
            [DataMember] public string EncryptedMagnePrint;
            [DataMember] public string EncryptedTrack1;
            [DataMember] public string EncryptedTrack2;
            [DataMember] public string EncryptedTrack3;
            [DataMember] public string CardData;
            [DataMember] public string CBCMAC;
            [DataMember] public string KSN;
            [DataMember] public string MagnePrintStatus;
            [DataMember] public string PANData;
            [DataMember] public string TelsaLioSerialNumber;
            [DataMember] public string Track1;
            [DataMember] public string Track2;
            [DataMember] public string Track3;
        }

        /// <summary>
        /// Captured signature
        /// </summary>
        [DataContract]
        public class MTPPSCRASignatureInfo
        {
            [DataMember] public byte SignatureOperationStatus;
            [DataMember] public byte[] SignatureData;
        }

        /// <summary>
        /// Entered PIN data
        /// </summary>
        [DataContract]
        public class MTPPSCRAPINInfo
        {
            [DataMember] public string PINData;
        }

        /// <summary>
        /// EMV tags read from or written to the device
        /// </summary>
        [DataContract]
        public class MTPPSCRAEMVTagInfo
        {
            [DataMember] public byte EMVTagOperationStatus;
            [DataMember] public string EMVTagData;
        }

        /// <summary>
        /// Fault raised by the device helper, handed on to the caller as FaultException of MTPPSCRAException
        /// </summary>
        public class MTPPSCRAFaultException : Exception
        {
            /// <summary>
            /// The timestamp is taken when the exception is constructed, not when it is thrown or
            /// caught.
            /// </summary>
            public MTPPSCRAFaultException(string code, string message) : base(message)
            {
                Code = new FaultCode(code);
                // "u" gives the universal sortable form ending in Z, with no fractional seconds.
                TransactionUTCTimestamp = DateTime.UtcNow.ToString("u");
            }

            public FaultCode Code { get; }
            /// <summary>
            /// AdditionalData is the only settable member and stays null unless a caller sets it.
            /// </summary>
            public KeyValuePair<string, string>[] AdditionalData { get; set; }
            public string TransactionUTCTimestamp { get; }
        }

        /// <summary>
        /// Used inside data contracts, so renaming or renumbering a member can change what clients
        /// receive.
        /// </summary>
        public enum PPSCRAEMVTransactionStatus
        {
            ACCEPT = 0x0,
            DECLINE = 0x1,
            ERROR = 0x2,
            /// <summary>
            /// Codes jump from 0x2 to 0x10; 0x03 to 0x0F are unassigned.
            /// </summary>
            CANCELLED_BY_HOST = 0x10,
            CONFIRM_AMOUNT_NO = 0x11,
            CONFIRM_AMOUNT_TIMEOUT = 0x12,
            CONFIRM_AMOUNT_CANCEL = 0x13,
            MSR_SELECT_CREDIT = 0x14,
            MSR_SELECT_DEBIT = 0x15,
            MSR_SELECT_CREDIT_DEBIT_TIMEOUT = 0x16,
            MSR_SELECT_CREDIT_DEBIT_CANCEL = 0x17,
            SIGNATURE_CAPTURE_CANCELLED_BY_HOST = 0x18,
            SIGNATURE_CAPTURE_TIMEOUT = 0x19,
            SIGNATURE_CAPTURE_CANCELLED_BY_USER = 0x1A,
            PIN_ENTRY_CANCELLED_BY_HOST = 0x1B,
            PIN_ENTRY_TIMEOUT = 0x1C,
            PIN_ENTRY_CANCELLED_BY_USER = 0x1D,
            MANUAL_SELECTION_CANCELLED_BY_HOST = 0x1E,
            MANUAL_SELECTION_TIMEOUT = 0x1F,
            MANUAL_SELECTION_CANCELLED_BY_USER = 0x20,
            WAITING_FOR_CARD_CANCELLED_BY_HOST = 0x21,
            WAITING_FOR_CARD_TIMEOUT = 0x22,
            WAITING_FOR_CARD_CANCELLED_BY_USER = 0x23,
            UNKNOWN = 0xFF
        }

        /// <summary>
        /// All values fit in a byte; UNKNOWN (0xFF) is the catch-all value.
        /// </summary>
        public enum SmartCardTransactionType
        {
            EMV_ARQC = 0x00,
            EMV_COMPLETE = 0x01,
            MSR = 0x02,
            NFC = 0x03,
            UNKNOWN = 0xFF
        }
    }
}
