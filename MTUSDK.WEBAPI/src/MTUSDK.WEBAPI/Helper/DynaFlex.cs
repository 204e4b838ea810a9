/*
 * Wraps an ARPC string, together with the DFDF25 value taken from an ARQC message, into one FF74
 * TLV hex string.
 */
namespace MTUSDK.WEBAPI.Helper
{
    public class DynaFlex
    {
        /// <summary>
        /// The ARPC is nested as tag 70 inside tag FA. The first 4 hex characters of ARQC are
        /// skipped before parsing. Any exception, such as a null or too-short ARQC, yields "".
        /// </summary>
        public static string buildAuthorizationPayload(string ARQC, string ARPC)
        {
            try
            {
                var ARPCTagSegment = new MagTek.TLV("70", ARPC);
                var genericData = new MagTek.TLV("FA", ARPCTagSegment);
                var listOfTags = MagTek.TLV.parseTLVData(ARQC.Substring(4));
                var TagValue = MagTek.TLV.getTagValue(listOfTags, "DFDF25"); 
                var tagseg = new MagTek.TLV("DFDF25", TagValue);

                // DFDF25 comes first, then FA, both inside FF74.
                var authRequestPayload = new MagTek.TLV("FF74", tagseg + genericData);
                return authRequestPayload.ToString();
            }
            catch { }
            return "";
        }
    }

}
