/*
 * Declares the PIN entry request and the PINData result shape. PINData converts implicitly to the
 * SOLRILIO MTPPSCRAPINInfo by packing its values into one comma-separated string. EnterPINResponse
 * derives from PINData, so it serializes the PIN members alongside its own and can use the same
 * conversion.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //EnterPIN

    [DataContract]
    public class EnterPINRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;
        [DataMember]
        public int PINMode { get; set; } = 0;
        [DataMember]
        public int MaxPINLength { get; set; }
        [DataMember]
        public int MinPINLength { get; set; }
        [DataMember]
        public int Tones { get; set; } = 0;
        [DataMember]
        public string PAN { get; set; } = null;
        [DataMember]
        public int Format { get; set; } = 0;
        [DataMember]
        public int Options { get; set; } = 0;
        [DataMember]
        public string[] UserSupplyPANMethods { get; set; } = null;

    }

    [DataContract]
    public class PINData
    {
        [DataMember]
        public string PINBlock { get; set; }
        [DataMember]
        public string KSN { get; set; }
        [DataMember]
        public int Format { get; set; }
        [DataMember]
        public int EncryptionType { get; set; }
        [DataMember]
        public int OperationStatus { get; set; }

        /// <summary>
        /// Joins KSN, PINBlock and OperationStatus in that order, so KSN "A1", PINBlock "B2" and
        /// status 0 give "A1,B2,0". A null string becomes an empty segment, and Format and
        /// EncryptionType are left out.
        /// </summary>
        public static implicit operator SOLRILIO.WEBAPI.MTPPSCRACommon.MTPPSCRAPINInfo(PINData pin)
        {
         return new SOLRILIO.WEBAPI.MTPPSCRACommon.MTPPSCRAPINInfo() { PINData = $"{pin.KSN},{pin.PINBlock},{pin.OperationStatus}" };
        }


    }
    /// <summary>
    /// This local type, not the SOLRILIO one of the same name, is what PINOutput refers to, since
    /// names in this namespace are found before the static import.
    /// </summary>
    public class MTPPSCRAPINInfo
    {
        public string PINData { get; set; }
    }

    [DataContract]
    public class EnterPINResponse : PINData
    {

        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public MTPPSCRAPINInfo PINOutput { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; } = null;  
    }
}
