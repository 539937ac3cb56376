using System;
using System.Text;

namespace bravaZo
{
    /// <summary>
    /// Conversions between bytes, hex text and BCD used to build and read the terminal's frames.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Bytes to upper-case hex text. Example: { 0x1B, 0x04 } gives "1B04".
        /// </summary>
        public static string BinToHex(byte[] data)
        {
            return Convert.ToHexString(data);
        }

        /// <summary>
        /// Hex text to bytes, two characters a byte, in either case. Example: "1b04" gives
        /// { 0x1B, 0x04 }.
        /// </summary>
        public static byte[] HexToBin(string hex)
        {
            return Convert.FromHexString(hex);
        }

        public static byte[] hexStringToByteArray(string hex)
        {
            return HexToBin(hex);
        }

        public static byte[] strToHexByte(string hex)
        {
            return HexToBin(hex);
        }

        /// <summary>
        /// One byte as two hex digits. Example: 13 gives "0D".
        /// </summary>
        public static string toHexString(int value)
        {
            return (value & 0xFF).ToString("X2");
        }

        /// <summary>
        /// The hex of each character's ASCII code. Example: "1000" gives "31303030".
        /// </summary>
        public static string strToAcsII(string str)
        {
            return BinToHex(Encoding.ASCII.GetBytes(str));
        }

        /// <summary>
        /// Reads len bytes from offset as packed decimal digits. Example: 0x12 gives 12.
        /// </summary>
        public static int BcdToInt(byte[] data, int offset, int len)
        {
            int value = 0;
            for (int i = offset; i < offset + len; i++)
            {
                value = value * 100 + (data[i] >> 4) * 10 + (data[i] & 0x0F);
            }
            return value;
        }

        /// <summary>
        /// Today's date as "yyyyMMdd".
        /// </summary>
        public static string getCurrentDate()
        {
            return DateTime.Now.ToString("yyyyMMdd");
        }

        /// <summary>
        /// The time of day as "HHmmss".
        /// </summary>
        public static string getCurrentTime()
        {
            return DateTime.Now.ToString("HHmmss");
        }
    }
}
