/*
 * Declares what an EMV TLV parser offers callers: splitting raw bytes into tag-length-value
 * records, fetching a value by its hex tag, and accessors that each return one known tag's value
 * or a fallback flag.
 */
using System;
using System.Collections.Generic;

namespace NSMTEMVTLVParser
{
    internal interface IMTEMVTLVParser
    {
        List<TLVClass> parseTLVData(byte[] EMVRawBytes);

        byte[]  getValueForTag(String sTag);

        byte[]  getEMVSREDBytes();
        
        byte[]  getDeviceSerial(); 
        byte[]  getKSN();

        byte[]  getTransactionDataEncryptionType();
        byte[]  getNumberOfPaddedBytes();
        byte[]  getTransactionStatus();
        byte[]  getMerchantData();
        byte[]  getIssuerAuthenticationData();
        byte[] getIssuerScript1();
        byte[] getIssuerScript2();
        bool    isMSRFallBack();
    }
}
