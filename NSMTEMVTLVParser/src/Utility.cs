/*
 * Converts between hex strings and byte arrays; parseTLVData uses the string-to-bytes direction to
 * inspect a tag's first byte, and TLVClass uses the reverse for display.
 */
using System;
using System.Linq;
using System.Text;

namespace NSMTEMVTLVParser
{
    public class Utility
    {
        /// <summary>
        /// Returns null if any character is not a hex digit, before converting anything. An
        /// odd-length string gets a leading zero, so "ABC" becomes "0ABC" and yields {0x0A, 0xBC};
        /// an empty string yields an empty array. A null string fails on its Length and is rethrown
        /// with the conversion message.
        /// </summary>
        public byte[] HexToByteConversion(String hex)
        {
            byte[] bytes = null;
            try
            {
                int length;
                Char ch;


                for (int i = 0; i < hex.Length; i++)
                {
                    ch = hex[i];
                    if (!((Char.IsDigit(ch)) || ((ch >= 'a') && (ch <= 'f')) || ((ch >= 'A') && (ch <= 'F'))))
                    {
                        return null;
                    }
                }


                if ((hex.Length) % 2 == 1)
                {
                    hex = "0" + hex;
                }
                length = hex.Length;

                bytes = new byte[length / 2];
                for (int i = 0; i < length; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
            }
            catch (Exception e)
            {
                throw (new Exception("Error while converting Hex string to byte array\n" + e.Message));
            }
            return bytes;
        }


        /// <summary>
        /// Writes two uppercase hex digits per byte, so {0x0A, 0xBC} gives "0ABC"; a null array
        /// gives an empty string.
        /// </summary>
        public String MakeHex(byte[] b)
        {
            int size = 0;
            System.Text.StringBuilder s = null;
            try
            {
                
                if (b == null)
                {
                    return "";
                }
                size = b.Length;

                s = new System.Text.StringBuilder(size * 2);
                for (int i = 0; i < size; i++)
                {
                    s.Append(b[i].ToString("X2"));
                }
            }
            catch (Exception e)
            {
                throw (new Exception("Error while converting byte array to Hex string\n" + e.Message));
            }
            return s.ToString();
        }
    }
}
