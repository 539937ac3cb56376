using System.Text;

namespace bravaZo.TLVprocess
{
    /// <summary>
    /// One BER-TLV element, its tag and value as upper-case hex text.
    /// </summary>
    public class TlvData
    {
        public string Tag { get; set; }
        public string Value { get; set; }

        public TlvData(string tag, string value)
        {
            Tag = tag;
            Value = value;
        }

        public string getTag()
        {
            return Tag;
        }

        public string getValue()
        {
            return Value;
        }

        /// <summary>
        /// The element as hex text: tag, length and value. A length above 127 takes the long form,
        /// 81 and one byte, or 82 and two bytes above 255.
        /// </summary>
        public string toHex()
        {
            int len = Value.Length / 2;
            string lenHex = len < 0x80 ? Util.toHexString(len)
                    : len < 0x100 ? "81" + Util.toHexString(len)
                    : "82" + Util.toHexString(len >> 8) + Util.toHexString(len);
            return Tag + lenHex + Value;
        }

        /// <summary>
        /// Appends the element's hex text to tlv; a value that was never set is left out.
        /// </summary>
        public static void append(StringBuilder tlv, string tag, string value)
        {
            if (value != null)
            {
                tlv.Append(new TlvData(tag, value).toHex());
            }
        }
    }
}
