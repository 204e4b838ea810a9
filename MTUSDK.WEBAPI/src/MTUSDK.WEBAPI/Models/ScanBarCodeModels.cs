/*
 * Declares the barcode scan request: device ID, wait time and an encryption setting, each a
 * serialized data member.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //ScanBarCode
    [DataContract]
    public class ScanBarCodeRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;
        [DataMember]
        public int Encryption { get; set; } = 0;
    }
}
