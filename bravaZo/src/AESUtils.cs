/*
 * Computes an AES-CMAC tag. Aes_Cmac gets two subkeys by encrypting a zero block with AesEncrypt
 * and shifting the result with Rol. It masks the last message block with one subkey, then
 * CBC-encrypts the whole message under a zero IV and keeps the final 16 bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace bravaZo
{
    class AESUtils
    {
        /// <summary>
        /// AES CMAC 加密
        /// </summary>
        public static byte[] Aes_Cmac(byte[] key, byte[] data)
        {
            // With a zero IV and a single block, this is plain AES of a zero block, and both
            // subkeys come from it.
            byte[] tmp = AesEncrypt(key, new byte[16], new byte[16]);
            // Each subkey is the previous value shifted left one bit, with 0x87 XORed into its
            // last byte when the bit shifted out was set.
            byte[] k1 = Rol(tmp);
            if ((tmp[0] & 0x80) == 0x80)
                k1[15] ^= 0x87;
            byte[] k2 = Rol(k1);
            if ((k1[0] & 0x80) == 0x80)
                k2[15] ^= 0x87;
            // An empty or partial last block is padded with 0x80 and then zeros, and masked with
            // k2; a full last block is masked with k1. Example: 20 bytes gain 12 (0x80 plus 11
            // zeros), making 32, and empty input becomes one block of 0x80 followed by 15 zeros.
            if (data.Length == 0 || data.Length % 16 != 0)
            {
                byte[] bt = new byte[16 - (data.Length % 16)];
                bt[0] = 0x80;
                data = data.Concat(bt.AsEnumerable()).ToArray();
                for (int i = 0; i < k2.Length; i++)
                    data[data.Length - 16 + i] ^= k2[i];
            }
            else
            {
                // A copy, so the caller's array is left as it was.
                data = data.ToArray();
                for (int i = 0; i < k1.Length; i++)
                    data[data.Length - 16 + i] ^= k1[i];
            }
            // After the CBC chain, the last ciphertext block is the tag.
            tmp = AesEncrypt(key, new byte[16], data);
            byte[] x = new byte[16];
            Array.Copy(tmp, tmp.Length - x.Length, x, 0, x.Length);
            return x;
        }
        /// <summary>
        /// 左移1位 再加上取得的数
        /// </summary>
        private static byte[] Rol(byte[] b)
        {
            // Shifts the whole array left one bit, carrying each byte's top bit into the low bit
            // of the byte before it; the top bit of b[0] is lost. Example: {0x01, 0x80} becomes
            // {0x03, 0x00}.
            byte[] x = new byte[b.Length];
            byte y = 0;
            for (int i = b.Length - 1; i >= 0; i--)
            {
                ushort t = (ushort)(b[i] << 1);
                x[i] = (byte)((t & 0xFF) + y);
                y = (byte)((t & 0xFF00) >> 8);
            }
            return x;
        }
        /// <summary>
        /// AES加密
        /// </summary>
        public static byte[] AesEncrypt(byte[] keys, byte[] iv, byte[] data)
        {
            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                // With no padding, data must already be a whole number of 16-byte blocks, which
                // Aes_Cmac ensures.
                aes.Padding = PaddingMode.None;
                aes.Key = keys;
                aes.IV = iv;
                using (var encryptor = aes.CreateEncryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            cs.Write(data, 0, data.Length);
                            cs.FlushFinalBlock();

                            return ms.ToArray();
                        }
                    }
                }
            }
        }
    }
}
