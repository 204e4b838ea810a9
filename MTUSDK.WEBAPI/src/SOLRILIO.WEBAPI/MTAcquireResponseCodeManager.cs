using MagTek;
using MTUSDK.WEBAPI.Helper;

namespace SOLRILIO.WEBAPI
{
    /// <summary>
    /// Builds the acquirer response (ARPC) that is sent to the device after the online authorization
    /// </summary>
    public class MTAcquireResponseCodeManager
    {
        private MTPPSCRACommon m_MTPPSCRACommon = new MTPPSCRACommon();

        /// <summary>
        /// Builds the ARPC from the issuer response with CommonHelper.BuildARPC: 8A approved ("00") if approvalStatus is 0,
        /// else declined ("05"), then 91, 71, 72 when given. In TLV tag format it goes, as in DynaPro's builder, into
        /// F9 { DFDF54 KSN, DFDF25 device serial, FA { 70 { ... } } }, led by its 2-byte length and padded with zeros to
        /// 8-byte blocks plus 4 bytes for the MAC.
        /// </summary>
        public byte[] ConstructARPCFromIssuerRespData(byte[] ksn, byte[] dsn, bool tlvTagFormat, byte approvalStatus, byte[] iad, byte[] ist1, byte[] ist2)
        {
            // Any nonzero approvalStatus declines. A null iad, ist1 or ist2 reaches BuildARPC as
            // "" through byteToHex.
            string arpc = CommonHelper.BuildARPC(approvalStatus == 0, false, m_MTPPSCRACommon.byteToHex(iad),
                m_MTPPSCRACommon.byteToHex(ist1), m_MTPPSCRACommon.byteToHex(ist2));
            if (tlvTagFormat)
            {
                TLV container = new TLV("F9", new TLV("DFDF54", m_MTPPSCRACommon.byteToHex(ksn)) + new TLV("DFDF25", m_MTPPSCRACommon.byteToHex(dsn))
                    + new TLV("FA", new TLV("70", arpc)));
                // The prefix is the container's byte count as 4 hex digits; for example, 40 hex
                // chars give "0014".
                arpc = (container.ToString().Length / 2).ToString("X4") + container;
                // Pads to a 16-char (8-byte) boundary, then adds 8 more chars (4 bytes); 44 chars
                // become 56. An exact multiple still gains 8.
                arpc = arpc.PadRight(((arpc.Length + 15) / 16) * 16 + 8, '0');
            }
            return m_MTPPSCRACommon.hexToByteArray(arpc);
        }
    }
}
