/*
 * Checks the DES helpers in two forms. The string form encrypts under a key held inside DESEncrypt
 * and returns Base64. The byte forms take an explicit 8-, 16- or 24-byte key. Each case encrypts,
 * compares with a fixed result where one is given, and decrypts back to the input.
 */
using bravaZo;
using System;
using System.Text;
using Xunit;

namespace BravaZo.Tests
{
    public class DESEncryptTests
    {
        [Fact]
        public void aStringEncryptsToBase64WithTheBuiltInKeyAndDecryptsBack()
        {
            string cipher = DESEncrypt.DesEncrypt("Cloud9 BravaZo 1000");
            // The 19-character input comes back as 24 cipher bytes, which is three 8-byte blocks,
            // so the string form fills the input up to a whole block before encoding it.
            Assert.Equal(24, Convert.FromBase64String(cipher).Length);
            Assert.Equal("Cloud9 BravaZo 1000", DESEncrypt.DesDecrypt(cipher));
        }

        /// <summary>
        /// Single DES against its classic worked example, three-key 3DES against the example of
        /// NIST SP 800-67; two-key 3DES is three-key with the first key again as the third.
        /// </summary>
        [Fact]
        public void desAndTripleDesMatchPublishedVectorsAndRoundTrip()
        {
            byte[] key = Util.HexToBin("133457799BBCDFF1");
            byte[] des = DESEncrypt.DesEncrypt(Util.HexToBin("0123456789ABCDEF"), key);
            Assert.Equal("85E813540F0AB405", Util.BinToHex(des));
            Assert.Equal("0123456789ABCDEF", Util.BinToHex(DESEncrypt.DesDecrypt(des, key)));

            byte[] key3 = Util.HexToBin("0123456789ABCDEF23456789ABCDEF01456789ABCDEF0123");
            // These are 24 ASCII bytes, exactly three blocks, so no filling enters the comparison
            // with the fixed result.
            byte[] plain = Encoding.ASCII.GetBytes("The qufck brown fox jump");
            byte[] tdes = DESEncrypt.DesEncrypt3(plain, key3);
            Assert.Equal("A826FD8CE53B855FCCE21C8112256FE668D5C05DD9B6B900", Util.BinToHex(tdes));
            Assert.Equal(plain, DESEncrypt.DesDecrypt3(tdes, key3));

            // The first 16 bytes of key3 are keys one and two. The next comparison builds the
            // 24-byte key from key one, key two and key one again, and DesEncrypt2 must give the
            // same cipher.
            byte[] key2 = key3[..16];
            byte[] tdes2 = DESEncrypt.DesEncrypt2(plain, key2);
            Assert.Equal(DESEncrypt.DesEncrypt3(plain, Util.HexToBin("0123456789ABCDEF23456789ABCDEF010123456789ABCDEF")), tdes2);
            Assert.Equal(plain, DESEncrypt.DesDecrypt2(tdes2, key2));
        }
    }
}
