// Stand-in for the card-reader SDK's MagTek helpers (hex and TLV), written only from the project's callers: not the
// maker's code. The card reader itself is simulated (Simulation.cs, MTUSDKNET.Device.cs); encryption is not simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MagTek
{
    public static class utils
    {
        public static byte[] HexStringToByteArray(string hex)
        {
            hex = new string((hex ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray());
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static string ByteArrayToHexString(this byte[] data)
        {
            return data == null ? "" : BitConverter.ToString(data).Replace("-", "");
        }

        public static string HexToASCIIString(string hex)
        {
            return Encoding.ASCII.GetString(HexStringToByteArray(hex));
        }
    }

    /// <summary>A BER-TLV: tag and value as hex; ToString gives tag + length + value.</summary>
    public class TLV
    {
        internal readonly string Tag;
        internal readonly string Value;

        public TLV(string tag, string hexValue)
        {
            Tag = tag.ToUpperInvariant();
            Value = (hexValue ?? "").ToUpperInvariant();
        }

        public TLV(string tag, TLV inner) : this(tag, inner == null ? "" : inner.ToString())
        {
        }

        public static string operator +(TLV a, TLV b)
        {
            return a.ToString() + b.ToString();
        }

        public override string ToString()
        {
            int n = Value.Length / 2;
            return Tag + (n < 0x80 ? n.ToString("X2") : n < 0x100 ? "81" + n.ToString("X2") : "82" + n.ToString("X4")) + Value;
        }

        public static List<TLV> parseTLVData(string hex)
        {
            return parseTLVData(utils.HexStringToByteArray(hex));
        }

        /// <summary>Every TLV in the data, those inside constructed tags included.</summary>
        public static List<TLV> parseTLVData(byte[] data)
        {
            var list = new List<TLV>();
            Parse(data, 0, data.Length, list);
            return list;
        }

        /// <summary>The hex value of the first TLV with that tag, or null.</summary>
        public static string getTagValue(List<TLV> list, string tag)
        {
            var found = list.FirstOrDefault(t => string.Equals(t.Tag, tag, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : found.Value;
        }

        /// <summary>Adds the TLVs of data[i..end) to list as it goes; throws on data that is cut short.</summary>
        internal static void Parse(byte[] d, int i, int end, List<TLV> list)
        {
            while (i < end)
            {
                int start = i;
                if ((d[i++] & 0x1F) == 0x1F)
                {
                    while ((d[i++] & 0x80) != 0)
                    {
                    }
                }
                string tag = d.Skip(start).Take(i - start).ToArray().ByteArrayToHexString();
                int length = d[i++];
                if ((length & 0x80) != 0)
                {
                    int count = length & 0x7F;
                    for (length = 0; count > 0; count--)
                    {
                        length = (length << 8) | d[i++];
                    }
                }
                if (i + length > end)
                {
                    throw new FormatException("TLV " + tag + " is longer than its data");
                }
                list.Add(new TLV(tag, d.Skip(i).Take(length).ToArray().ByteArrayToHexString()));
                if ((d[start] & 0x20) != 0)
                {
                    Parse(d, i, i + length, list);
                }
                i += length;
            }
        }
    }
}
