/*
 * Helpers for card-reader transactions. BuildARPC builds the response string sent back to the card
 * after authorisation: a fixed result TLV, then optional tag 91, 71 and 72 TLVs built from hex
 * strings the caller passes in. Both ParseTLVResponse overloads parse the device's raw EMV TLV
 * reply once with MTEMVTLVParser and copy fields onto the caller's model. Nothing is copied unless
 * the reply holds EMV SRED data. The SmartCardResponse overload also works out a card brand, from
 * the application identifier when one is present and otherwise from track 2 text split by getPAN.
 * All members are static and share no state.
 */
using System;
using System.Linq;
using System.Text;
using MagTek;
using MTUSDK.WEBAPI.Models;
using NSMTEMVTLVParser;
using CreditCardValidator;

namespace MTUSDK.WEBAPI.Helper
{
    public class CommonHelper
    {
        #region Constants
        const char _SS1 = '%';
        const char _FS1 = '^';
        const char _ES1 = '?';
        const char _SS2 = ';';
        const char _FS2 = '=';
        const char _ES2 = '?';
        #endregion

        #region Public method
        /// <summary>
        /// True only when the device reports exactly the Connected state; every other connection
        /// state counts as not connected.
        /// </summary>
        public static bool IsConnected(MTUSDKNET.IDevice device)
        {
            return device.getConnectionState() == MTUSDKNET.ConnectionState.Connected;
        }

        /// <summary>
        /// Returns a hex string of TLVs joined in a fixed order: result TLV, then tag 91, 71 and
        /// 72. Each of the last three is left out when its input is empty or whitespace. Example:
        /// Approval=false, Z3=false, AuthenticationData "ABC" and no templates give "8A023035"
        /// followed by the tag 91 TLV built from "AB".
        /// </summary>
        public static string BuildARPC(bool Approval, bool Z3, string AuthenticationData, string Template1, string Template2)
        {
            //Card Authentication Result
            string result1 = Approval ? "8A023030" : "8A023035";
            // Z3 overrides Approval: when Z3 is true, the same fixed prefix is used whatever
            // Approval says.
            if(Z3)
            {
                result1 = "8A025A33";
            }

            // Authentication Data
            string authData = AuthenticationData;
            // A null value, or any single non-hex character, discards the whole authentication
            // data rather than just the bad characters, so tag 91 is then omitted.
            if (authData == null || authData.All(x => "0123456789ABCDEFabcdef".Contains(x)) == false)
            {
                Logger.Log($"Filter out \"X\" in authentication data");
                authData = "";
            }
            // A hex string must hold whole bytes, so an odd-length value loses its last character,
            // e.g. "12345" becomes "1234".
            if (authData.Length % 2 == 1)
            {
                authData = authData.Substring(0, authData.Length - 1);
                Logger.Log($"Filter out one more byte : {authData}");
            }
            var result2 = string.IsNullOrWhiteSpace(authData) ? "" : (new TLV("91", authData)).ToString();

            // Issuer Script Template 1
            var result3 = string.IsNullOrWhiteSpace(Template1) ? "" : (new TLV("71", Template1)).ToString();

            // Issuer Script Template 2
            var result4 = string.IsNullOrWhiteSpace(Template2) ? "" : (new TLV("72", Template2)).ToString();

            var ARPC = $"{result1}{result2}{result3}{result4}";
            return ARPC;
        }

        /// <summary>
        /// Copies fields from the device's TLV reply onto the given output and returns it. After
        /// the SRED check, each getter is tested on its own, so any field the reply lacks keeps the
        /// value the caller passed in. Byte values are stored as hex strings, except the
        /// padded-byte count.
        /// </summary>
        public static SmartCardTransactionExOutput ParseTLVResponse(SmartCardTransactionExOutput lpSmartCardTransactionExOutput, SmartCardDataType DataType, byte[] lpData)
        {
            Logger.Log("+ MTPPSCRAHelper:ParseTLVResponse");
            SmartCardTransactionExOutput lpRetData = lpSmartCardTransactionExOutput;
            // Parsed once; every getter below reads from this one parser.
            MTEMVTLVParser lpTLV = new MTEMVTLVParser(lpData, true);
            byte[] rspDataBytes = lpTLV.getEMVSREDBytes();
            // SRED data is the gate: a reply without it comes back unchanged, even if it carries a
            // KSN or a serial number.
            if (rspDataBytes != null)
            {
                rspDataBytes = lpTLV.getKSN();
                if (rspDataBytes != null)
                {
                    // KSN, serial number and the other byte fields are stored as hex text through
                    // MagTek.utils.ByteArrayToHexString.
                    lpRetData.KSN = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:KSN=" + lpRetData.KSN);
                }
                rspDataBytes = lpTLV.getDeviceSerial();
                if (rspDataBytes != null)
                {
                    lpRetData.DeviceSerialNumber = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:DSN=" + lpRetData.DeviceSerialNumber);
                }
                rspDataBytes = lpTLV.getTransactionDataEncryptionType();
                if (rspDataBytes != null)
                {
                    lpRetData.EncryptionType = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:EncryptionType=" + lpRetData.EncryptionType);
                }
                rspDataBytes = lpTLV.getNumberOfPaddedBytes();
                if (rspDataBytes != null)
                {
                    // Only the first byte of the padded-bytes value is kept, as a count.
                    lpRetData.NumberOfPaddedBytes = rspDataBytes[0];
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:NumberOfPaddedBytes=" + lpRetData.NumberOfPaddedBytes.ToString());
                }
                rspDataBytes = lpTLV.getEMVSREDBytes();
                if (rspDataBytes != null)
                {
                    lpRetData.EMVSREDData = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:EMVSREDBytes=" + lpRetData.EMVSREDData);
                }
                rspDataBytes = lpTLV.getMerchantData();
                if (rspDataBytes != null)
                {
                    lpRetData.MerchantData = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:MerchantData=" + lpRetData.MerchantData);
                }
                rspDataBytes = lpTLV.getCardHolderName();
                if (rspDataBytes != null)
                {
                    // The name is stored as hex of its raw bytes, not as text, and only its byte
                    // length goes to the log.
                    lpRetData.CardHolderName = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:CardHolderName length=" + rspDataBytes.Length);
                }
                rspDataBytes = lpTLV.getCardType();
                if (rspDataBytes != null)
                {
                    lpRetData.CardType = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:CardType=" + lpRetData.CardType);
                }
                rspDataBytes = lpTLV.getFallBackIndicator();
                if (rspDataBytes != null)
                {
                    lpRetData.FallbackIndicator = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:FallBackIndicator=" + lpRetData.FallbackIndicator);
                }
                rspDataBytes = lpTLV.getServiceCode();
                if (rspDataBytes != null)
                {
                    lpRetData.ServiceCode = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:ServiceCode=" + lpRetData.ServiceCode);
                }

                rspDataBytes = lpTLV.getMaskedICCTrack2();
                if (rspDataBytes != null)
                {
                    lpRetData.MaskedICCTrack2 = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:MaskedICCTrack2=" + lpRetData.MaskedICCTrack2);
                }
            }
            Logger.Log("- MTPPSCRAHelper:ParseTLVResponse");
            return lpRetData;
        }

        /// <summary>
        /// Same field copying as the other overload, but onto TransactionOutput, which must already
        /// be non-null, plus card-brand detection. With isBatchData set, the padded-byte count and
        /// SRED data go to the ForBatch fields instead, and the normal fields keep their incoming
        /// values. The batch padded count is not logged.
        /// </summary>
        public static SmartCardResponse ParseTLVResponse(SmartCardResponse lpSmartCardResponse, byte[] lpData, bool isBatchData = false)
        {
            Logger.Log("+ MTPPSCRAHelper:ParseTLVResponse");
            SmartCardResponse lpRetData = lpSmartCardResponse;
            MTEMVTLVParser lpTLV = new MTEMVTLVParser(lpData, true);
            byte[] rspDataBytes = lpTLV.getEMVSREDBytes();
            
            if (rspDataBytes != null)
            {
                rspDataBytes = lpTLV.getKSN();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.KSN = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:KSN=" + lpRetData.TransactionOutput.KSN);
                }
                rspDataBytes = lpTLV.getDeviceSerial();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.DeviceSerialNumber = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:DSN=" + lpRetData.TransactionOutput.DeviceSerialNumber);
                }
                rspDataBytes = lpTLV.getTransactionDataEncryptionType();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.EncryptionType = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:EncryptionType=" + lpRetData.TransactionOutput.EncryptionType);
                }
                rspDataBytes = lpTLV.getNumberOfPaddedBytes();
                if (rspDataBytes != null)
                {
                    if(!isBatchData)
                    {
                        lpRetData.TransactionOutput.NumberOfPaddedBytes = rspDataBytes[0];
                        Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:NumberOfPaddedBytes=" + lpRetData.TransactionOutput.NumberOfPaddedBytes.ToString());
                    }
                    else
                    {
                        lpRetData.TransactionOutput.NumberOfPaddedBytesForBatch = rspDataBytes[0];
                    }
                }
                rspDataBytes = lpTLV.getEMVSREDBytes();
                if (rspDataBytes != null)
                {
                    if(!isBatchData)
                    {
                        lpRetData.TransactionOutput.EMVSREDData = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    }
                    else
                    {
                        lpRetData.TransactionOutput.EMVSREDDataForBatch = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    }
                    
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:EMVSREDBytes=" + (isBatchData ? lpRetData.TransactionOutput.EMVSREDDataForBatch : lpRetData.TransactionOutput.EMVSREDData));
                }
                rspDataBytes = lpTLV.getMerchantData();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.MerchantData = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:MerchantData=" + lpRetData.TransactionOutput.MerchantData);
                }
                rspDataBytes = lpTLV.getCardHolderName();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.CardHolderName = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:CardHolderName length=" + rspDataBytes.Length);
                }
                rspDataBytes = lpTLV.getCardType();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.CardType = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:CardType=" + lpRetData.TransactionOutput.CardType);
                }
                rspDataBytes = lpTLV.getFallBackIndicator();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.FallbackIndicator = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:FallBackIndicator=" + lpRetData.TransactionOutput.FallbackIndicator);
                }
                rspDataBytes = lpTLV.getServiceCode();
                if (rspDataBytes != null)
                {
                    lpRetData.TransactionOutput.ServiceCode = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:ServiceCode=" + lpRetData.TransactionOutput.ServiceCode);
                }

                rspDataBytes = lpTLV.getMaskedICCTrack2();
                if (rspDataBytes != null)
                {
                    
                    lpRetData.TransactionOutput.MaskedICCTrack2 = MagTek.utils.ByteArrayToHexString(rspDataBytes);
                    Logger.Log(":MTPPSCRAHelper:ParseTLVResponse:MaskedICCTrack2=" + lpRetData.TransactionOutput.MaskedICCTrack2);
                }
                // The brand comes from the AID when tag 9F06 is present. Track 2 is parsed only
                // when it is absent, so a reply holding both never reaches getPAN.
                if(lpTLV.getValueForTag("9F06") != null)    //Application Identifier
                {
                    // The AID is stored as hex, and the same hex is passed to getCardBrandByAID.
                    lpRetData.TransactionOutput.ApplicationIdentifier = MagTek.utils.ByteArrayToHexString(lpTLV.getValueForTag("9F06"));
                    lpRetData.TransactionOutput.CardBrand = getCardBrandByAID(MagTek.utils.ByteArrayToHexString(lpTLV.getValueForTag("9F06")));
                }
                else
                {
                    // DFDF4D is preferred over DFDF33; if neither tag is present, CardBrand keeps
                    // its incoming value.
                    byte[] trackData = (lpTLV.getValueForTag("DFDF4D") != null) ? lpTLV.getValueForTag("DFDF4D") : lpTLV.getValueForTag("DFDF33");  // Masked/Encrypted  (UnMasked/Clear) Track2 data.
                    if(trackData != null)
                        lpRetData.TransactionOutput.CardBrand = getCardBrand(trackData);
                }
            }
            
            Logger.Log("- MTPPSCRAHelper:ParseTLVResponse");
            return lpRetData;
        }
        /// <summary>
        /// Masked digits appear as '*', and each is turned into '0' so the detector gets an
        /// all-digit number of the same length with the leading digits intact. For example,
        /// "4111********1111" becomes "4111000000001111".
        /// </summary>
        private static string getCardBrand(byte[] trackData)
        {
            TrackTwoModel track2 = getPAN(trackData);
            var detector = new CreditCardDetector(track2.PAN.Replace('*', '0'));
            string cardBrand = detector.BrandName;
            return cardBrand;
        }

        /// <summary>
        /// Uses only the first 10 hex characters (5 bytes) of the AID; an AID string shorter than
        /// 10 characters makes Substring throw.
        /// </summary>
        private static string getCardBrandByAID(string AID)
        {
            var detector = new CreditCardDetector(AID.Substring(0, 10), false, true);
            string cardBrand = detector.BrandName;
            return cardBrand;
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 text, then splits the track at '='. Example:
        /// ";4000123412341234=1111222333?" gives PAN "4000123412341234", ExpirationDate "1111",
        /// ServiceCode "222" and DiscretionaryData "333", and SourceString holds the whole input.
        /// </summary>
        private static TrackTwoModel getPAN(byte[] trackData)
        {
            string trackTwoData = System.Text.Encoding.UTF8.GetString(trackData);
            // Takes the text strictly between the first ';' and the last '?', so both sentinels
            // are excluded; a missing '?' gives a negative length and Substring throws.
            string track2 = trackTwoData.Substring(trackTwoData.IndexOf(';') + 1, trackTwoData.LastIndexOf('?') - trackTwoData.IndexOf(';') - 1);
            // More than 40 characters between the sentinels is rejected before any splitting.
            if (track2.Length > 40)
            {
                throw new Exception("Track data exced maximum length");
            }
            // Without '=' the array has one element and reading track2Data[1] throws. Only the
            // first two parts are used. Short data after '=' just gives shorter or empty fields,
            // because Take and Skip stop at the end.
            string[] track2Data = track2.Split('=');   // separate pan and remaining data
            // SourceString keeps the ';' and '?' sentinels, unlike the other fields.
            var result = new TrackTwoModel
            {
                PAN = track2Data[0],
                ExpirationDate = new string(track2Data[1].Take(4).ToArray()),
                ServiceCode = new string(track2Data[1].Skip(4).Take(3).ToArray()),
                DiscretionaryData = new string(track2Data[1].Skip(7).ToArray()),
                SourceString = trackTwoData.Substring(trackTwoData.IndexOf(';'), trackTwoData.LastIndexOf('?') - trackTwoData.IndexOf(';') + 1)
            };

            return result;
        }

        #endregion

    }
}
