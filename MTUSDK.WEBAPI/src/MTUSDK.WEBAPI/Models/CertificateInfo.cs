/*
 * Carries a certificate as format, Base64 text and password, and converts implicitly to the SDK's
 * CertificateInfo by decoding the text to bytes.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class CertificateInfo
    {
        [DataMember]
        public string Format { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public string Password { get; set; }

        public static implicit operator MTUSDKNET.CertificateInfo(CertificateInfo c)
        {
            // Any failure is swallowed and the conversion yields null, such as Data not being
            // valid Base64 or c itself being null.
            try
            {
                byte[] _data = Convert.FromBase64String(c.Data);
                MTUSDKNET.CertificateInfo certInfo = new MTUSDKNET.CertificateInfo(c.Format, _data, c.Password);
                return certInfo;
            }
            catch
            { }
            return null;
        }
    }
}
