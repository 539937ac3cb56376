/*
 * Checks that TlvData.toHex and Field55Test.parseFiled55Data are inverses across short and long
 * tags and lengths. It also checks that parsing fails on a cut-off element and tries a few Util
 * conversions.
 */
using bravaZo;
using bravaZo.TLVprocess;
using System;
using System.Linq;
using Xunit;

namespace BravaZo.Tests
{
    /// <summary>
    /// The TLV and hex conversions that every frame's decoding rests on.
    /// </summary>
    public class TlvTests
    {
        [Fact]
        public void parseReadsTwoByteTagsAndLongLengthsAsToHexWritesThem()
        {
            // 400 hex digits are 200 bytes and 600 are 300 bytes, enough to need the one-byte 81
            // and the two-byte 82 length forms.
            string value200 = new string('A', 400);
            string value300 = new string('B', 600);
            string hex = new TlvData("1F89", "01").toHex() + new TlvData("9F06", "A0000000041010").toHex()
                    + new TlvData("DF02", value200).toHex() + new TlvData("5A", value300).toHex();
            // 1F89 is a two-byte tag because the low five bits of its first byte are all set. A
            // length of 200 is written 81C8 and a length of 300 is written 82012C.
            Assert.Equal("1F8901019F0607A0000000041010DF0281C8" + value200 + "5A82012C" + value300, hex);
            var list = Field55Test.parseFiled55Data(hex);
            Assert.Equal(new[] { "1F89", "9F06", "DF02", "5A" }, list.Select(t => t.getTag()));
            Assert.Equal(new[] { "01", "A0000000041010", value200, value300 }, list.Select(t => t.getValue()));
        }

        [Fact]
        public void parseRejectsAnElementThatRunsPastTheEnd()
        {
            // The element declares 7 value bytes but only 5 follow.
            Assert.ThrowsAny<Exception>(() => Field55Test.parseFiled55Data("9F0607A000000004"));
        }

        [Fact]
        public void utilConvertsBetweenBytesHexAsciiAndBcd()
        {
            Assert.Equal("1B04", Util.BinToHex(Util.strToHexByte("1b04")));
            Assert.Equal("0D", Util.toHexString(13));
            // strToAcsII gives the hex of each character's ASCII code, so "1000" becomes 31 30 30
            // 30.
            Assert.Equal("31303030", Util.strToAcsII("1000"));
            // This reads two BCD bytes from offset 0, so 12 34 becomes 1234.
            Assert.Equal(1234, Util.BcdToInt(new byte[] { 0x12, 0x34 }, 0, 2));
        }
    }
}
