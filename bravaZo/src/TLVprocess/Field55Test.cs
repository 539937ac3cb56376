using System;
using System.Collections.Generic;

namespace bravaZo.TLVprocess
{
    /// <summary>
    /// Parses BER-TLV text such as the EMV data of field 55.
    /// </summary>
    public class Field55Test
    {
        /// <summary>
        /// Splits hex text into its elements in order. A tag whose first byte has its low five
        /// bits set is two bytes long; a length byte 81 or 82 is followed by one or two length
        /// bytes. Throws on an element that runs past the end of the text.
        /// </summary>
        public static List<TlvData> parseFiled55Data(string hex)
        {
            byte[] data = Util.HexToBin(hex);
            List<TlvData> list = new List<TlvData>();
            int pos = 0;
            while (pos < data.Length)
            {
                int tagLen = (data[pos] & 0x1F) == 0x1F ? 2 : 1;
                string tag = Util.BinToHex(data[pos..(pos + tagLen)]);
                pos += tagLen;
                int len = data[pos++];
                if (len == 0x81)
                {
                    len = data[pos++];
                }
                else if (len == 0x82)
                {
                    len = data[pos] * 256 + data[pos + 1];
                    pos += 2;
                }
                if (pos + len > data.Length)
                {
                    throw new ArgumentException("TLV element " + tag + " runs past the end of the data");
                }
                list.Add(new TlvData(tag, Util.BinToHex(data[pos..(pos + len)])));
                pos += len;
            }
            return list;
        }
    }
}
