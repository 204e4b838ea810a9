using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRILIO.WEBAPI
{
    /// <summary>
    /// Builds the acquirer response (ARPC) that is sent to the device after the online authorization
    /// </summary>
    public class MTAcquireResponseCodeManager
    {
        /// <summary>
        /// Builds the ARPC from the issuer response: 8A authorization response code ("00" if approvalStatus is 0, else "05"),
        /// 91 issuer authentication data, 71/72 issuer script templates (each left out when empty).
        /// In TLV tag format they go, as in DynaPro's builder, into F9 { DFDF54 KSN, DFDF25 device serial, FA { 70 { ... } } },
        /// led by its 2-byte length and padded with zeros to 8-byte blocks plus 4 bytes for the MAC.
        /// </summary>
        public byte[] ConstructARPCFromIssuerRespData(byte[] ksn, byte[] dsn, bool tlvTagFormat, byte approvalStatus, byte[] iad, byte[] ist1, byte[] ist2)
        {
            byte[] arpc = tlv("8A", approvalStatus == 0 ? new byte[] { 0x30, 0x30 } : new byte[] { 0x30, 0x35 })
                .Concat(tlv("91", iad)).Concat(tlv("71", ist1)).Concat(tlv("72", ist2)).ToArray();
            if (!tlvTagFormat)
            {
                return arpc;
            }
            byte[] container = tlv("F9", tlv("DFDF54", ksn).Concat(tlv("DFDF25", dsn)).Concat(tlv("FA", tlv("70", arpc))).ToArray());
            byte[] message = new byte[(container.Length + 2 + 7) / 8 * 8 + 4];
            message[0] = (byte)(container.Length >> 8);
            message[1] = (byte)container.Length;
            Array.Copy(container, 0, message, 2, container.Length);
            return message;
        }

        /// <summary>
        /// Encodes tag, BER length and value; empty when there is no value
        /// </summary>
        private static byte[] tlv(string tag, byte[] value)
        {
            List<byte> tlv = new List<byte>();
            if (value == null || value.Length == 0)
            {
                return tlv.ToArray();
            }
            for (int i = 0; i < tag.Length; i += 2)
            {
                tlv.Add(Convert.ToByte(tag.Substring(i, 2), 16));
            }
            if (value.Length > 0xFF)
            {
                tlv.AddRange(new byte[] { 0x82, (byte)(value.Length >> 8) });
            }
            else if (value.Length > 0x7F)
            {
                tlv.Add(0x81);
            }
            tlv.Add((byte)value.Length);
            tlv.AddRange(value);
            return tlv.ToArray();
        }
    }
}
