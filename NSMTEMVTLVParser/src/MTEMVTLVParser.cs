/*
 * Parses a buffer of EMV data in BER-TLV form into a flat list of TLVClass records and answers
 * lookups on that list. The byte-array constructor strips an optional two-byte big-endian length
 * header, runs parseTLVData on the rest and keeps the result in _EMVDataElement; every accessor
 * then goes through getValueForTag, which scans that list. The parameterless constructor leaves
 * the list null, so on such an instance every accessor returns null (or false), and calling
 * parseTLVData alone does not store its result. Accessors and the constructor replace exceptions
 * raised in their try blocks with a fixed message, while parseTLVData keeps the inner message in
 * its text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace NSMTEMVTLVParser
{
    public class MTEMVTLVParser : IMTEMVTLVParser
    {
        /// <summary>
        /// Tags are written as uppercase hex strings of the tag bytes, the same form parseTLVData
        /// builds, though getValueForTag compares them ignoring case.
        /// </summary>
        private const String _TAG_DEVICE_SERIAL_NUMBER      = "DFDF25";
        private const String _TAG_MSR_FALLBACK_INDICATOR    = "DFDF53";
        private const String _TAG_TRANSACTION_DATA_KSN      = "DFDF56";
        private const String _TAG_TRANSACTION_DATA_ENCRYPTION_TYPE = "DFDF57";
        private const String _TAG_NUMBER_OF_PADDING_BYTES   = "DFDF58";

        /// <summary>
        /// Same tag value as _TAG_MSR_FALLBACK_INDICATOR, so getFallBackIndicator and isMSRFallBack
        /// read the same record.
        /// </summary>
        private const String _TAG_FALLBACKINDICATOR = "DFDF53";
        private const String _TAG_CARDHOLDERNAME    = "5F20";
        private const String _TAG_SERVICECODE       = "5F30";
        private const String _TAG_MASKED_TK2_ICC    = "DFDF4D";

        private const String _TAG_CARDTYPE          = "DFDF52";

        private const String _TAG_SRED              = "DFDF59";
        private const String _TAG_ARQC              = "70";
        private const String _TAG_MERCHANT_DATA     = "F7";

        private const String _TAG_TRANSACTION_STATUS = "DFDF1A";

        /// <summary>
        /// Flat record list, set only by the byte-array constructor; while it is null every
        /// accessor returns null without searching.
        /// </summary>
        private List<TLVClass>  _EMVDataElement;
        private byte[]          _RawEMVData;

        /// <summary>
        /// These tag names are read from the application settings when the object is created; a
        /// missing key leaves the field null.
        /// </summary>
        private String  _TAG_ISSUER_AUTHENTICATION_DATA = ConfigurationManager.AppSettings["EMV_TAG_ISSUER_AUTH_DATA"];
        private String  _TAG_ISSUER_SCRIPT1_DATA        = ConfigurationManager.AppSettings["EMV_TAG_ISSUER_SCRIPT1_DATA"];
        private String  _TAG_ISSUER_SCRIPT2_DATA        = ConfigurationManager.AppSettings["EMV_TAG_ISSUER_SCRIPT2_DATA"];


        public MTEMVTLVParser()
        {
            _EMVDataElement = null;
            _RawEMVData     = null;
        }

        /// <summary>
        /// Linear scan that returns the Value of the first record whose tag equals sTag ignoring
        /// case, so "dfdf25" matches "DFDF25". When a tag occurs more than once, the earliest in
        /// buffer order wins, and a container is listed before its own contents. The stored array
        /// itself is returned, so changing it changes the record. Returns null when nothing was
        /// parsed or no tag matches.
        /// </summary>
        public byte[] getValueForTag(String sTag)
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    for (int iTlvCtr = 0; iTlvCtr < _EMVDataElement.Count; iTlvCtr++)
                    {
                        if (String.Compare(sTag, _EMVDataElement[iTlvCtr].Tag, true) == 0)
                        {
                            return _EMVDataElement[iTlvCtr].Value;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getValueForTag"));
            }
        }

        public MTEMVTLVParser(byte[] EMVDatBytes, bool isHeaderLengthIncluded)
        {
            int length = 0;
            int startIndex = 0;
            // Set to the full input here, header included, but parseTLVData then replaces it with
            // the stripped copy.
            _RawEMVData = EMVDatBytes;
            // With a header, bytes 01 2C give a length of 0x012C = 300 and only the next 300 bytes
            // are parsed; anything after them is ignored. The header is read outside the try
            // block, so an input shorter than two bytes surfaces as an index error, not the
            // constructor error.
            if (isHeaderLengthIncluded)
            {
                //first 2 bytes is length
                length = (EMVDatBytes[0] << 8) + EMVDatBytes[1];
                startIndex = 2;
                // A header claiming more bytes than follow it is rejected; a shorter claim is
                // accepted.
                if (length > EMVDatBytes.Length - startIndex)
                {
                    throw (new Exception("Invalid Length"));
                }
            }
            else
            {
                length = EMVDatBytes.Length;
            }
            // The copy makes the parser see a buffer that begins at the first tag.
            byte[] newData = new byte[length];
            Buffer.BlockCopy(EMVDatBytes, startIndex, newData, 0, length);
            _EMVDataElement = null;
            try
            {
                _EMVDataElement = parseTLVData(newData);
            }
            catch (Exception ex)
            {
                // The parser's detailed message is dropped here; only this fixed text reaches the
                // caller.
                throw (new Exception("Error MTEMVTLVParser Constructor."));
            }
        }

        /// <summary>
        /// Walks the buffer one record at a time, tag then length then value, appending records in
        /// buffer order. For a constructed tag the value is recorded but the index is not moved
        /// past it, so the loop goes on to parse the nested records as well; the result is flat,
        /// each container followed by its contents. Each field's errors get a field-specific
        /// message and are wrapped again by the outer catch.
        /// </summary>
        public List<TLVClass> parseTLVData(byte[] RawEMVData)
        {
            List<TLVClass>  tlvList        = new List<TLVClass>();
            Utility         utilityClass    = new Utility();
            try
            {
                string  strTag          = null;
                int     intTagLen       = 0;
                string  strTemp         = null;
                byte[]  byteValue       = null;

                int     byteLen         = RawEMVData.Length;
                int     bit8_6_Len      = 0;
                int     i = 0;

                // Reading index 3 makes any input shorter than four bytes fail with the outer
                // parsing error before the loop starts.
                byte    minimumLengthCheck = RawEMVData[3];
                _RawEMVData = RawEMVData;

                // Stopping before the last index means a single byte left at the end is never read
                // as a tag.
                while (i < RawEMVData.Length - 1)
                {
                    strTag      = null;
                    // Low five bits all set (0x1F) marks a tag that continues into following
                    // bytes.
                    bit8_6_Len  = (RawEMVData[i] & (0x1F));

                    try
                    {
                        // After the first byte, each byte with bit 0x80 set is followed by another
                        // tag byte, and the first byte without it ends the tag. Example: DF DF 25
                        // appends "DF", then "DF" since 0xDF has 0x80, then 0x25 lacks it and is
                        // appended after the loop, giving "DFDF25". A single-byte tag such as 0x70
                        // skips this block and becomes "70".
                        if (bit8_6_Len == 0x1F)
                        {
                            strTag += RawEMVData[i].ToString("X2");
                            i++;
                            bit8_6_Len = (RawEMVData[i] & (0x80));
                            while (bit8_6_Len == 0x80)
                            {
                                strTag += RawEMVData[i].ToString("X2");
                                i++;
                                bit8_6_Len = (RawEMVData[i] & (0x80));
                            }
                        }
                        strTag += RawEMVData[i].ToString("X2");
                        int val = Int32.Parse(strTag, System.Globalization.NumberStyles.HexNumber);
                        i++;
                    }
                    catch (Exception e)
                    {
                        throw (new Exception("Error while parsing the TAG field from TLV data format\n" + e.Message));
                    }
                    // Bit 0x80 of the first length byte selects the long form, whose low seven
                    // bits count the length bytes that follow.
                    bit8_6_Len = (RawEMVData[i] & 0x80);
                    try
                    {
                        // Long form example: 82 01 2C reads two bytes, strTemp "012C", length 300;
                        // 81 C8 gives 200. A bare 0x80 leaves strTemp null, Int32.Parse throws and
                        // the failure is reported as a length error.
                        if (bit8_6_Len == 0x80)
                        {
                            intTagLen   = RawEMVData[i] & 0x7F;

                            i++;
                            strTemp = null;

                            for (int j = 0; j < intTagLen; j++)
                            { 
                                strTemp += RawEMVData[i].ToString("X2");
                                i++;
                            }
                            byteLen = Int32.Parse(strTemp, System.Globalization.NumberStyles.HexNumber);
                        }
                        else
                        {
                            // Short form: the byte itself is the length, 0 to 127.
                            byteLen = RawEMVData[i] & 0x7F;
                            i++;
                        }
                    }
                    catch (Exception e)
                    {
                        throw (new Exception("Error while parsing the Length field from TLV data format\n" + e.Message));
                    }
               
                    try
                    {
                        // The value must fit in the bytes left after the length field, so parsing
                        // stops with an error instead of reading past the buffer.
                        if (byteLen < 0 || byteLen > RawEMVData.Length - i)
                        {
                            throw (new Exception("Invalid Length"));
                        }
                        if (byteLen > 0)
                        {
                            byteValue   = new byte[byteLen];
                            if (byteLen > 0) { Buffer.BlockCopy(RawEMVData, i, byteValue, 0, byteLen); }
                            
                            //Do not skip the value of constructed tags. [8.b6 = 1]
                            byte[] bt = utilityClass.HexToByteConversion(strTag);
                            // bt[0] is the first tag byte, since strTag is built from two-digit
                            // pairs. Bit 0x20 marks a constructed tag: for 0x70 or 0xF7 it is set
                            // and the index stays at the start of the value, while for 0xDF it is
                            // clear and the value is skipped.
                            int constr = 0x20 & bt[0];
                            if (constr != 0x20)
                            {
                                i += byteLen;
                            }    
                        }
                        else
                        {
                            // Zero length stores an empty, non-null array; the index is already
                            // past the length field, so parsing continues with the next tag.
                            byteValue = new byte[0];
                        }

                        tlvList.Add(new TLVClass(strTag, byteLen, byteValue));                       

                    }
                    catch(Exception e)
                    {
                        throw (new Exception("IPAD lib Error while parsing the VALUE field from TLV data format\n" + e.Message));
                    }
 
                }
            }
            catch (Exception e)
            {
                throw (new Exception("Error while parsing TLV data\n" + e.Message));
            }
            return tlvList;
        }

       
         /// <summary>
         /// Like the other single-tag accessors that follow, returns the first matching record's
         /// value, or null when nothing was parsed or the tag is absent, and replaces any failure
         /// with a fixed message.
         /// </summary>
         public byte[]   getEMVSREDBytes()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_SRED);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getEMVSREDBytes"));
            }
        }

        public byte[]   getCardType()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_CARDTYPE);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getMaskedICCTrack2"));
            }
        }

        public byte[]   getMaskedICCTrack2()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_MASKED_TK2_ICC);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getMaskedICCTrack2"));
            }
        }

        public byte[]   getServiceCode()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_SERVICECODE);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getServiceCode"));
            }
        }

        public byte[]   getCardHolderName()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_CARDHOLDERNAME);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getCardHolderName"));
            }
        }
        public byte[]   getFallBackIndicator()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_FALLBACKINDICATOR);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getDeviceSerial"));
            }
        }
       
        public byte[]   getDeviceSerial()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_DEVICE_SERIAL_NUMBER);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getDeviceSerial"));
            }
        }

        public byte[] getIssuerAuthenticationData()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    // A null or empty setting returns null without searching the list.
                    if (_TAG_ISSUER_AUTHENTICATION_DATA != null && _TAG_ISSUER_AUTHENTICATION_DATA.Length > 0)
                    {
                        return getValueForTag(_TAG_ISSUER_AUTHENTICATION_DATA);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getIssuerAuthenticationData"));
            }
        }

        public byte[] getIssuerScript1()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    if (_TAG_ISSUER_SCRIPT1_DATA != null && _TAG_ISSUER_SCRIPT1_DATA.Length > 0)
                    {
                        return getValueForTag(_TAG_ISSUER_SCRIPT1_DATA);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getIssuerAuthenticationData"));
            }
        }

        public byte[] getIssuerScript2()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    if (_TAG_ISSUER_SCRIPT2_DATA != null && _TAG_ISSUER_SCRIPT2_DATA.Length > 0)
                    {
                        return getValueForTag(_TAG_ISSUER_SCRIPT2_DATA);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getIssuerAuthenticationData"));
            }
        }

        public byte[]   getMerchantData()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_MERCHANT_DATA);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getMerchantData"));
            }
        }

        public byte[]   getKSN()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_TRANSACTION_DATA_KSN);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getKSN"));
            }
        }

        public byte[] getTransactionDataEncryptionType()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_TRANSACTION_DATA_ENCRYPTION_TYPE);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getTransactionDataEncryptionType()"));
            }
        }
        
        public byte[] getNumberOfPaddedBytes()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_NUMBER_OF_PADDING_BYTES);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getNumberOfPaddedBytes()"));
            }
        }
        public byte[]   getTransactionStatus()
        {
            try
            {
                if (_EMVDataElement != null)
                {
                    return getValueForTag(_TAG_TRANSACTION_STATUS);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (new Exception("Error getTransactionStatus()"));
            }
        }
        /// <summary>
        /// True only when the first byte of the DFDF53 value is 0x01; a missing tag, an empty value
        /// or any other byte such as 0x00 or 0x02 gives false.
        /// </summary>
        public bool     isMSRFallBack()
        {
            bool fallback   = false;
            try
            {
                if (_EMVDataElement != null)
                {
                    byte[] bytes = getValueForTag(_TAG_MSR_FALLBACK_INDICATOR);
                    if (bytes != null && bytes.Length > 0)
                    {
                        fallback = (bytes[0] == 0x01) ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw (new Exception("Error isMSRFallBack"));
            }
            return fallback;
        }
    }

}
