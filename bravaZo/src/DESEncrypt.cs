/*
 * Wraps DES in two ways. The string methods encrypt UTF-8 text to Base64 and back with the shared
 * KEY as both key and IV, in the provider's default mode. The byte methods run single DES in ECB
 * without padding. DesEncrypt2, DesEncrypt3, DesDecrypt2 and DesDecrypt3 chain those single-DES
 * calls as encrypt-decrypt-encrypt, or the reverse, with two or three 8-byte keys cut from
 * keyBytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace bravaZo
{
    public sealed class DESEncrypt
    {
        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private DESEncrypt()
        {

        }

        /// <summary>
        /// 设置密钥
        /// </summary>
        public static byte[] KEY = Util.hexStringToByteArray("3030303030303030");

        /// <summary>
        /// Reads KEY at each call, so text encrypted here decrypts with DesDecrypt(string) only
        /// while KEY holds the same value.
        /// </summary>
        public static string DesEncrypt(String encryptString)
        {
            //转换为字节数组
            byte[] rgbKey = KEY;
            byte[] rgbIV = KEY;
            byte[] byteEncrypt = Encoding.UTF8.GetBytes(encryptString);


            DESCryptoServiceProvider DESProvider = new DESCryptoServiceProvider();

            //创建加密流
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DESProvider.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            //通过加密对象加密
            cStream.Write(byteEncrypt, 0, byteEncrypt.Length);
            // The provider defaults to CBC with PKCS7 padding, and this call writes the padded
            // last block, so output is the input rounded up to the next multiple of 8. Example: 5
            // UTF-8 bytes give 8 bytes, or 12 Base64 characters.
            cStream.FlushFinalBlock();

            return Convert.ToBase64String(mStream.ToArray());
        }

        /**
         * 加密
         */
        public static byte[]  DesEncrypt(byte[] inputByteArray, byte[] keyBytes)
        {
            byte[] rgbIV = keyBytes;
            DESCryptoServiceProvider DESProvider = new DESCryptoServiceProvider();
            // ECB with no padding, so the input must be a multiple of 8 bytes and keyBytes a valid
            // 8-byte DES key; each block is encrypted on its own.
            DESProvider.Mode = CipherMode.ECB;
            DESProvider.Padding = PaddingMode.None;


            //创建加密流
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DESProvider.CreateEncryptor(keyBytes, rgbIV), CryptoStreamMode.Write);
            //通过加密对象加密
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            mStream.Close();

            return mStream.ToArray();
        }

        /**
         * 加密
         */
        public static byte[] DesEncrypt2(byte[] inputByteArray, byte[] keyBytes)
        {
            // Zero-pads to the next multiple of 8 so the ECB calls accept the input. Example: 13
            // bytes become (13 / 8 + 1) * 8 = 16. Lengths already a multiple of 8, including 0,
            // are left as they are.
            if (inputByteArray.Length % 8 > 0)
            {
                byte[] newByteArray = new byte[((inputByteArray.Length / 8 + 1) * 8)];
                Array.Copy(inputByteArray, 0, newByteArray, 0, inputByteArray.Length);
                inputByteArray = newByteArray;
            }
            byte[] key1 = new byte[8];
            byte[] key2 = new byte[8];
            // keyBytes needs at least 16 bytes. The first 8 are key1 and the next 8 are key2, and
            // key1 is used again for the last step.
            Array.Copy(keyBytes, 0, key1, 0, 8);
            Array.Copy(keyBytes, 8, key2, 0, 8);

            byte[] encBytes;
            encBytes = DesEncrypt(inputByteArray, key1);
            encBytes = DesDecrypt(encBytes, key2);
            encBytes = DesEncrypt(encBytes, key1);

            return encBytes;
        }

        /**
         * 加密
         */
        public static byte[] DesEncrypt3(byte[] inputByteArray, byte[] keyBytes)
        {
            if (inputByteArray.Length % 8 > 0)
            {
                byte[] newByteArray = new byte[((inputByteArray.Length / 8 + 1) * 8)];
                Array.Copy(inputByteArray, 0, newByteArray, 0, inputByteArray.Length);
                inputByteArray = newByteArray;
            }
            byte[] key1 = new byte[8];
            byte[] key2 = new byte[8];
            byte[] key3 = new byte[8];
            // Same zero padding as DesEncrypt2, but keyBytes needs at least 24 bytes, split into
            // three 8-byte keys.
            Array.Copy(keyBytes, 0, key1, 0, 8);
            Array.Copy(keyBytes, 8, key2, 0, 8);
            Array.Copy(keyBytes, 16, key3, 0, 8);

            byte[] encBytes;
            encBytes = DesEncrypt(inputByteArray, key1);
            encBytes = DesDecrypt(encBytes, key2);
            encBytes = DesEncrypt(encBytes, key3);

            return encBytes;
        }

        /// <summary>
        /// Reverses DesEncrypt(string): it decodes the Base64, decrypts with KEY as both key and
        /// IV, then decodes the bytes as UTF-8.
        /// </summary>
        public static string DesDecrypt(String decryptString)
        {
            byte[] rgbKey = KEY;
            byte[] rgbIV = KEY;
            byte[] byteDecrypt = Convert.FromBase64String(decryptString);

            DESCryptoServiceProvider DESProvider = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DESProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(byteDecrypt, 0, byteDecrypt.Length);
            cStream.FlushFinalBlock();

            return Encoding.UTF8.GetString(mStream.ToArray());
        }

        /// <summary>
        /// Inverse of the ECB DesEncrypt(byte[], byte[]) under the same 8-byte key; no padding is
        /// removed.
        /// </summary>
        public static byte[] DesDecrypt(byte[] inputByteArray, byte[] keyBytes)
        {
            byte[] rgbIV = keyBytes;

            DESCryptoServiceProvider DESProvider = new DESCryptoServiceProvider();
            DESProvider.Mode = CipherMode.ECB;
            DESProvider.Padding = PaddingMode.None;

            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DESProvider.CreateDecryptor(keyBytes, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.Flush();
            mStream.Close();

            return mStream.ToArray();
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static byte[] DesDecrypt2(byte[] inputByteArray, byte[] keyBytes)
        {
            byte[] key1 = new byte[8];
            byte[] key2 = new byte[8];
            Array.Copy(keyBytes, 0, key1, 0, 8);
            Array.Copy(keyBytes, 8, key2, 0, 8);
            // Undoes DesEncrypt2 by running its steps backwards with the same keys. The input must
            // be a multiple of 8 bytes, and the zero padding DesEncrypt2 added stays in the
            // result.
            byte[] decBytes = DesDecrypt(inputByteArray, key1);
            decBytes = DesEncrypt(decBytes, key2);
            decBytes = DesDecrypt(decBytes, key1);
            return decBytes;
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static byte[] DesDecrypt3(byte[] inputByteArray, byte[] keyBytes)
        {
            byte[] key1 = new byte[8];
            byte[] key2 = new byte[8];
            byte[] key3 = new byte[8];
            Array.Copy(keyBytes, 0, key1, 0, 8);
            Array.Copy(keyBytes, 8, key2, 0, 8);
            Array.Copy(keyBytes, 16, key3, 0, 8);
            // Starts with key3 because DesEncrypt3 finished with it, so the three steps unwind in
            // reverse order.
            byte[] decBytes = DesDecrypt(inputByteArray, key3);
            decBytes = DesEncrypt(decBytes, key2);
            decBytes = DesDecrypt(decBytes, key1);
            return decBytes;
        }
    }
}
