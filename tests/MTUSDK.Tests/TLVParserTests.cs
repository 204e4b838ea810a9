/*
 * Checks that the EMV TLV parser reads tags nested in an F9 template behind a two-byte length
 * header, returns null for tags that are absent, and throws when a declared length runs past the
 * data.
 */
using System;
using System.Text;
using NSMTEMVTLVParser;
using Xunit;

namespace MTUSDK.Tests
{
    public class TLVParserTests
    {
        private static readonly Utility Hex = new Utility();

        [Fact]
        public void ReadsTagsNestedInATemplateBehindTheLengthHeader()
        {
            // F9 template holding 5F20 (name), DFDF56 (KSN), DFDF59 (SRED data); 2-byte length header first
            string body = "F91E" + "5F2008444F452F4A4F484E" + "DFDF560AFFFF9876543210E00001" + "DFDF590401020304";
            // The header is the body's byte count as four hex digits: 70 hex characters give 35
            // bytes, written 0023; true tells the parser the header is present.
            var parser = new MTEMVTLVParser(Hex.HexToByteConversion((body.Length / 2).ToString("X4") + body), true);

            Assert.Equal("DOE/JOHN", Encoding.ASCII.GetString(parser.getCardHolderName()));
            Assert.Equal("FFFF9876543210E00001", Hex.MakeHex(parser.getKSN()));
            Assert.Equal("01020304", Hex.MakeHex(parser.getEMVSREDBytes()));
            Assert.Null(parser.getTransactionStatus());
            Assert.Null(parser.getValueForTag("9F06"));
        }

        [Fact]
        public void RejectsAHeaderLengthLongerThanTheData()
        {
            // The header claims 0x10 = 16 bytes but only four follow.
            var ex = Assert.Throws<Exception>(() => new MTEMVTLVParser(Hex.HexToByteConversion("00105F200141"), true));
            Assert.Equal("Invalid Length", ex.Message);
        }

        [Fact]
        public void RejectsATagLengthPastTheEndOfTheData()
        {
            // No header here (false); 5F20 declares nine bytes but only eight follow.
            Assert.Throws<Exception>(() => new MTEMVTLVParser(Hex.HexToByteConversion("5F2009444F452F4A4F484E"), false));
        }
    }
}
