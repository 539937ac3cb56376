/*
 * Drives Cloud9BravaZo, opened as "I9" or "M6", against a Terminal on a serial port. Results come
 * back through getReadMsg as a status and a message string, not through callbacks. TERMINAL is
 * static and shared, so the constructor resets its info layout, card delay, failure, silence and
 * stored AIDs and keys before each test. Dispose closes the port after each test.
 */
using bravaZo;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TerminalStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BravaZoShare.Tests
{
    /// <summary>
    /// Cloud9BravaZo's jobs against the terminal stand-in, for an I9 and an M6 Plus.
    /// </summary>
    public class Cloud9BravaZoTests : IDisposable
    {
        private static readonly Terminal TERMINAL = new Terminal(1);
        private readonly Cloud9BravaZo mBravaZo = new Cloud9BravaZo();

        public Cloud9BravaZoTests()
        {
            TERMINAL.InfoLayout = 1;
            TERMINAL.CardDelay = 600;
            TERMINAL.FailStatus = 0;
            TERMINAL.Silent = false;
            TERMINAL.Aids.Clear();
            TERMINAL.CaKeys.Clear();
        }

        public void Dispose()
        {
            mBravaZo.close();
        }

        private void open(string deviceType)
        {
            Assert.True(mBravaZo.openPort(deviceType, TERMINAL.PortName));
        }

        private string read(READ_STATUS expected, int timeout = 8)
        {
            StringBuilder msg;
            // getReadMsg returns its status as an int, which is cast to READ_STATUS for the
            // comparison.
            Assert.Equal(expected, (READ_STATUS)mBravaZo.getReadMsg(out msg, timeout));
            return msg.ToString();
        }

        /// <summary>
        /// Starts getReadMsg first and makes the calls while it waits, as a program whose wait runs
        /// on another thread does.
        /// </summary>
        private string readWhile(Action calls, READ_STATUS expected)
        {
            StringBuilder msg = null;
            int status = 0;
            // getReadMsg blocks on this thread. The 200 ms sleep lets that wait begin before the
            // calls run, so results arrive while a wait is running.
            Thread th = new Thread(() => status = mBravaZo.getReadMsg(out msg, 8));
            th.Start();
            Thread.Sleep(200);
            calls();
            // Join comes before status and msg are read, since the thread writes both.
            th.Join();
            Assert.Equal(expected, (READ_STATUS)status);
            return msg.ToString();
        }

        [Fact]
        public void openPortOpensEitherDeviceAndGivesFalseForAMissingPort()
        {
            open("I9");
            mBravaZo.close();
            open("M6");
            mBravaZo.close();
            // A missing port gives false for either device type, not an exception.
            Assert.False(mBravaZo.openPort("I9", "/dev/no-such-port"));
            Assert.False(mBravaZo.openPort("M6", "/dev/no-such-port"));
        }

        [Theory]
        [InlineData("I9", 0)]
        [InlineData("I9", 1)]
        [InlineData("M6", 1)]
        public void getTerminalInfoReturnsTheTerminalsIdentity(string deviceType, int layout)
        {
            // Each info layout the Terminal can use must yield the same identity fields in the
            // message.
            TERMINAL.InfoLayout = layout;
            open(deviceType);
            mBravaZo.getTerminalInfo();
            string msg = read(READ_STATUS.Status_Success);
            Assert.Contains("TerminalNo:" + Terminal.TERMINAL_NO, msg);
            Assert.Contains("Tsn:" + Terminal.TSN, msg);
            Assert.Contains("SoftVersion:" + Terminal.SOFT_VERSION, msg);
            Assert.Contains("KernelVer:" + Terminal.KERNEL_VERSION, msg);
            Assert.Contains("HardwareVer:" + Terminal.HARDWARE_VERSION, msg);
            Assert.Contains("BluetoothName:" + Terminal.BLUETOOTH_NAME, msg);
            // A result that lands before the wait begins is still returned, even by a wait of 0.
            mBravaZo.getTerminalInfo();
            // The 500 ms pause lets the reply arrive while no wait is running.
            Thread.Sleep(500);
            Assert.Equal(msg, read(READ_STATUS.Status_Success, 0));
        }

        [Theory]
        [InlineData("I9")]
        [InlineData("M6")]
        public void updateAIDAndCaKeyStoresTheThreeAidsAndTwoKeys(string deviceType)
        {
            open(deviceType);
            // updateAIDAndCaKey sends its own fixed set: three AIDs and the keys with index 05 and
            // 06 under RID A000000004.
            mBravaZo.updateAIDAndCaKey();
            Assert.Equal(new[] { "A0000000041010", "A0000000042203", "A0000000043060" }, TERMINAL.Aids.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "A00000000405", "A00000000406" }, TERMINAL.CaKeys.Keys.OrderBy(k => k));
            Assert.Contains("DF1105FE50BCA000", TERMINAL.Aids["A0000000041010"]);
            // The length 81B0 gives this key's modulus 176 bytes, and 81F8 below gives the other
            // key's modulus 248 bytes.
            Assert.Contains("DF0281B0B8048ABC", TERMINAL.CaKeys["A00000000405"]);
            Assert.Contains("DF0281F8CB26FC83", TERMINAL.CaKeys["A00000000406"]);
        }

        [Fact]
        public void processSwipeCardOnAnI9ReturnsTheCardWithTheAmountSent()
        {
            open("I9");
            mBravaZo.processSwipeCard("1234", "Sale");
            string msg = read(READ_STATUS.Status_Success);
            Assert.Contains("CardNo:" + Terminal.CARD_NO, msg);
            Assert.Contains("ExpiryDate:" + Terminal.CARD_EXPIRY, msg);
            // The amount "1234" is sent in tag 9F02 as six BCD bytes. Sale appears as 9C with
            // value 00, and tag 5F2A carries 0840.
            Assert.Contains("9F0206000000001234", msg);
            Assert.Contains("9C0100", msg);
            Assert.Contains("5F2A020840", msg);
        }

        [Theory]
        [InlineData("Sale", "00")]
        [InlineData("Refund", "20")]
        [InlineData("Inquiry", "31")]
        public void processSwipeCardOnAnM6SendsTheTransactionType(string tranType, string typeCode)
        {
            open("M6");
            mBravaZo.processSwipeCard("560", tranType);
            string msg = read(READ_STATUS.Status_Success);
            Assert.Contains("CardNo:" + Terminal.CARD_NO, msg);
            Assert.Contains("ExpiryDate:" + Terminal.CARD_EXPIRY, msg);
            Assert.Contains("9F0206000000000560", msg);
            // On an M6, Sale, Refund and Inquiry are sent as 9C values 00, 20 and 31.
            Assert.Contains("9C01" + typeCode, msg);
        }

        [Theory]
        [InlineData("I9")]
        [InlineData("M6")]
        public void stopTradeCancelsAPendingCardRead(string deviceType)
        {
            // The 1500 ms card delay keeps the read pending long enough for stopTrade to cancel
            // it.
            TERMINAL.CardDelay = 1500;
            open(deviceType);
            mBravaZo.processSwipeCard("1000", "Sale");
            Assert.Equal("Trade stopped", readWhile(() => mBravaZo.stopTrade(), READ_STATUS.Status_Cancel));
            // With no new result, a later read returns the same "Trade stopped" message but with
            // Status_TimeOut.
            Assert.Equal("Trade stopped", read(READ_STATUS.Status_TimeOut, 2));
        }

        [Fact]
        public void localLoggerWritesALineToTheZLoggerFile()
        {
            string marker = "marker " + Guid.NewGuid();
            Cloud9BravaZo.LocalLogger(marker);
            // The log file is Log/BravaZoShare.log beside the test binaries. Each line ends with
            // "[INFO] " and the message.
            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Log", "BravaZoShare.log"));
            Assert.Contains(lines, line => line.EndsWith("[INFO] " + marker));
        }

        [Theory]
        [InlineData("I9")]
        [InlineData("M6")]
        public void aDeviceErrorStatusEndsInStatusErrorWithItsCode(string deviceType)
        {
            open(deviceType);
            // The failure is set after openPort, so opening still succeeds. Status 0x35 appears as
            // decimal 53 after "Error" and as hex 35 at the end.
            TERMINAL.FailStatus = 0x35;
            mBravaZo.getTerminalInfo();
            string msg = read(READ_STATUS.Status_Error);
            Assert.StartsWith("Error 53: ", msg);
            Assert.EndsWith("error code: 35", msg);
        }

        [Theory]
        [InlineData("I9")]
        [InlineData("M6")]
        public void aCallWhileOneIsPendingGets204AndNoReplyEndsInTimeOut(string deviceType)
        {
            open(deviceType);
            TERMINAL.Silent = true;
            // The Terminal stays silent, so the first call stays pending. The second call is
            // refused at once with 204, which ends the running wait with Status_Error. The next
            // read then gets the first call's TimeOut.
            string msg = readWhile(() => { mBravaZo.getTerminalInfo(); mBravaZo.getTerminalInfo(); }, READ_STATUS.Status_Error);
            Assert.StartsWith("Error " + ErrorCode.ERROR_CODE_204 + ":", msg);
            Assert.Equal("TimeOut", read(READ_STATUS.Status_TimeOut));
        }
    }
}
