/*
 * Holds one parsed TLV record: the tag as an uppercase hex string, its declared length and its
 * value bytes, all settable through properties. ToString renders a record as one line of text
 * ending in a newline.
 */
using System;

namespace NSMTEMVTLVParser
{
    public class TLVClass
    {
        private string _tag;
        private int _length;
        private byte[] _value;

        public TLVClass()
        {
            this._tag = null;
            this._length = 0;
            this._value = null;
        }

        public TLVClass(String tag, int length, byte[] value)
        {
            this._tag = tag;
            this._length = length;
            this._value = value;
        }

        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }
        public byte[] Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private void SetVarvalue(byte[] Arr, int ind, byte[] data, int len)
        {
            if (len > 0)
            {
                Buffer.BlockCopy(Arr, ind, data, 0, len);
            }
        }

        /// <summary>
        /// Length is printed as four hex digits, so 300 shows as 012C, and the value goes through
        /// MakeHex; a null tag or any formatting failure yields an empty string.
        /// </summary>
        public override String ToString()
        {
            String tmpTLVData = String.Empty;
            Utility utilityClass = new Utility();
            try
            {
                if (_tag != null)
                {
                    tmpTLVData = "Tag = " + _tag + "|Length = " + _length.ToString("X4") + "|Value = " + utilityClass.MakeHex(_value) + Environment.NewLine;
                }
            }
            catch
            {

            }
            return tmpTLVData;
        }

    }


}
