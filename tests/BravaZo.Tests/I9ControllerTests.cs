/*
 * Drives I9Controller through its public calls against a Terminal object reached over a serial
 * port. Each job is judged by the listener callback it raises and by what the Terminal stored.
 * Controller, terminal and listener are static, so every test shares one open port, and the
 * assembly attribute turns off parallel runs. The constructor resets the terminal's failure
 * status, its silence and the listener queue before each test. Tests wait for each callback
 * through RecordingListener.next before sending the next command, because the controller refuses a
 * command while another is pending.
 */
using bravaZo;
using bravaZo.bean;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TerminalStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BravaZo.Tests
{
    /// <summary>
    /// I9Controller's own jobs, called as a library caller calls them, against the terminal
    /// stand-in.
    /// </summary>
    public class I9ControllerTests
    {
        private static readonly Terminal TERMINAL = new Terminal(1);
        private static readonly RecordingListener LISTENER = new RecordingListener();
        /// <summary>
        /// Static initializers run in textual order, so TERMINAL and LISTENER exist when open()
        /// runs. A failed Assert here throws during type initialization and so fails every test in
        /// the class.
        /// </summary>
        private static readonly I9Controller CONTROLLER = open();
        /// <summary>
        /// The same eight bytes are passed as the check value in every key download below.
        /// </summary>
        private static readonly byte[] CMAC = Util.HexToBin("0000000000000000");

        private static I9Controller open()
        {
            I9Controller controller = I9Controller.GetInstance(LISTENER);
            Assert.True(controller.openPort(TERMINAL.PortName, 115200));
            return controller;
        }

        public I9ControllerTests()
        {
            // These statics outlive each test, so a failure status or silence set by an earlier
            // test is cleared here before it can reach this one.
            TERMINAL.FailStatus = 0;
            TERMINAL.Silent = false;
            LISTENER.clear();
        }

        private static void assertSuccess(int type)
        {
            // Takes the next recorded callback, which must be onExecuteSuccess. Index 1 is its
            // type argument.
            Assert.Equal(type, LISTENER.next("onExecuteSuccess")[1]);
        }

        [Fact]
        public void setAutomaticShutdownIsKeptByTheTerminal()
        {
            CONTROLLER.setAutomaticShutdown(30);
            assertSuccess((int)enmExecuteType.ET_SET_SHUTDWON);
            Assert.Equal(30, TERMINAL.AutoShutdown);
        }

        [Fact]
        public void theClockIsSetAndReadBack()
        {
            // The time is written in the same yyyyMMddHHmmss form that is parsed back below.
            CONTROLLER.setTerminalDateTime("20261214103000");
            assertSuccess((int)enmExecuteType.ET_SET_TIME);
            CONTROLLER.getTerminalDateTime();
            DateTime time = DateTime.ParseExact((string)LISTENER.next("onGetTerminalDateTime")[1], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // The ten-second window allows the terminal clock to run on between the set and the
            // read.
            Assert.InRange(time, new DateTime(2026, 12, 14, 10, 30, 0), new DateTime(2026, 12, 14, 10, 30, 10));
        }

        [Fact]
        public void emvParametersAreStoredAndCleared()
        {
            AIDParameters aid = new AIDParameters();
            aid.setAID("A0000000041010");
            aid.setTacDefault("FE50BCA000");
            CONTROLLER.downloadAIDParameters(aid);
            assertSuccess((int)enmExecuteType.ET_DOWNLOAD_AID);
            CAPublicKey key = new CAPublicKey();
            key.setRID("A000000004");
            key.setCAPKI(5);
            key.setModul("B8048ABC30C90D97");
            key.setExponent("03");
            key.setExpireDate("20241231");
            key.setCheckSum("EBFA0D5D06D8CE702DA3EAE890701D45E274C845");
            CONTROLLER.downloadPublicKey(key);
            assertSuccess((int)enmExecuteType.ET_DOWNLOAD_PUBKEY);
            // TERMINAL keeps each AID record as TLV hex keyed by the AID. The default TAC set
            // above appears under tag DF11.
            Assert.Equal("9F0607A0000000041010DF010100DF1105FE50BCA000DF160100DF170100", TERMINAL.Aids["A0000000041010"]);
            // CA keys are keyed by RID followed by the key index as one hex byte, so RID
            // A000000004 with index 5 gives A00000000405.
            Assert.StartsWith("9F0605A0000000049F220105DF050420241231", TERMINAL.CaKeys["A00000000405"]);
            // A key without expiry date or checksum is stored without them, and the next command
            // is not refused.
            CAPublicKey keyWithoutCheckSum = new CAPublicKey();
            keyWithoutCheckSum.setRID("A000000003");
            keyWithoutCheckSum.setCAPKI(9);
            keyWithoutCheckSum.setModul("9D912248DE0A4E39");
            keyWithoutCheckSum.setExponent("03");
            CONTROLLER.downloadPublicKey(keyWithoutCheckSum);
            assertSuccess((int)enmExecuteType.ET_DOWNLOAD_PUBKEY);
            // The whole record is compared, so any expiry or checksum field added for a key that
            // has none fails the test.
            Assert.Equal("9F0605A0000000039F220109DF060100DF070100DF02089D912248DE0A4E39DF040103", TERMINAL.CaKeys["A00000000309"]);

            CONTROLLER.clearAIDParameters();
            assertSuccess((int)enmExecuteType.ET_CLEAR_AID);
            CONTROLLER.clearPublicKey();
            assertSuccess((int)enmExecuteType.ET_CLEAR_PUBKEY);
            Assert.Empty(TERMINAL.Aids);
            Assert.Empty(TERMINAL.CaKeys);
        }

        [Fact]
        public void apduPassthroughPowersOnAnswersEachCommandAndPowersOff()
        {
            // The callback carries the card type and a data block that ends with the Terminal's
            // ATR.
            CONTROLLER.powerOnAPDU(0, 5);
            object[] powerOn = LISTENER.next("onPowerOnAPDU");
            Assert.Equal(0, powerOn[1]);
            Assert.EndsWith(Terminal.ATR, Util.BinToHex((byte[])powerOn[2]));
            // All three commands go in one call and the answers come back as one list in the same
            // order. The select of the Terminal's card AID gives 9000, the select of another AID
            // gives 6A82, and the third command gives 6D00.
            CONTROLLER.sendApdu(0, new List<byte[]> { Util.HexToBin("00A4040007" + Terminal.CARD_AID),
                    Util.HexToBin("00A4040007A0000000031010"), Util.HexToBin("0084000008") }, 5);
            List<byte[]> answers = (List<byte[]>)LISTENER.next("onSendApdu")[1];
            Assert.Equal(new[] { "9000", "6A82", "6D00" }, answers.Select(Util.BinToHex));
            CONTROLLER.powerOffAPDU();
            // Powering off is reported under the same ET_OPEN_APDU type as powering on.
            assertSuccess((int)enmExecuteType.ET_OPEN_APDU);
            // The power-on confirmation (02 E1 00 behind the status) is a success and no timeout
            // follows it.
            TERMINAL.Silent = true;
            CONTROLLER.powerOnAPDU(0, 0);
            // With the Terminal silent, this injected frame is the only reply. The arguments have
            // the shape SDKController passes on: the action, then the whole frame as hex from 02
            // to 03.
            CONTROLLER.DataInterface1.OnDataCallback("02E0", "0200070002E00002E10003");
            assertSuccess((int)enmExecuteType.ET_OPEN_APDU);
            TERMINAL.Silent = false;
            // A later battery request must still get its answer, which shows the injected reply
            // ended the pending power-on without a timeout taking its place.
            CONTROLLER.getBatteryPower();
            LISTENER.next("onGetBatteryPower");
        }

        [Fact]
        public void getBatteryPowerMapsTheLevelToItsBand()
        {
            // Each pair is a raw level and its expected percent. The points give 100 from 3900, 75
            // from 3700 to 3899, 50 from 3500 to 3699, 25 from 3200 to 3499, and 5 below 3200.
            foreach (int[] band in new[] { new[] { 3900, 100 }, new[] { 3899, 75 }, new[] { 3700, 75 }, new[] { 3699, 50 },
                    new[] { 3500, 50 }, new[] { 3499, 25 }, new[] { 3200, 25 }, new[] { 3199, 5 } })
            {
                TERMINAL.BatteryLevel = band[0];
                CONTROLLER.getBatteryPower();
                Assert.Equal(band[1], LISTENER.next("onGetBatteryPower")[1]);
            }
        }

        [Fact]
        public void caculateMacReturnsTheMacOfTheDataUnderTheMacKey()
        {
            byte[] macKey = Util.HexToBin("0123456789ABCDEFFEDCBA9876543210");
            // With key index 2 this stores the key under SK02, as keysAreLoadedIntoTheTerminal
            // shows. The success type is 21.
            CONTROLLER.downloadSK(0, 1, 2, macKey, CMAC);
            assertSuccess(21);
            byte[] data = Encoding.ASCII.GetBytes("0200 amount 000000001000");
            CONTROLLER.caculateMac(data);
            // The expected MAC XORs every data byte into an 8-byte block at its position modulo 8,
            // so bytes 0, 8 and 16 of these 24 fold into xor[0]. The block is then encrypted with
            // two-key 3DES under the MAC key and compared as hex.
            byte[] xor = new byte[8];
            for (int i = 0; i < data.Length; i++)
            {
                xor[i % 8] ^= data[i];
            }
            Assert.Equal(Util.BinToHex(DESEncrypt.DesEncrypt2(xor, macKey)), LISTENER.next("onCaculateMac")[1]);
        }

        [Fact]
        public void pinEntryReturnsTheFormat0BlockUnderThePinKey()
        {
            byte[] pinKey = Util.HexToBin("FEDCBA98765432100123456789ABCDEF");
            CONTROLLER.downloadSK(0, 1, 1, pinKey, CMAC);
            assertSuccess(21);
            CONTROLLER.PINEntry(Encoding.ASCII.GetBytes(Terminal.CARD_NO));
            byte[] block = DESEncrypt.DesDecrypt2((byte[])LISTENER.next("onPINEntryResult")[1], pinKey);
            // This PAN field is four zero digits followed by 12 card-number digits starting at
            // index 3. XOR with the decrypted block must leave the clear PIN field: length 4,
            // digits 1234, then F fill.
            byte[] panField = Util.HexToBin("0000" + Terminal.CARD_NO.Substring(3, 12));
            Assert.Equal("041234FFFFFFFFFF", Util.BinToHex(block.Zip(panField, (a, b) => (byte)(a ^ b)).ToArray()));
        }

        [Fact]
        public void sendOnlineProcessResultReturnsTheCardsAnswer()
        {
            // The first argument is the response code as ASCII "00". The second is TLV hex holding
            // tag 91 with ten bytes.
            CONTROLLER.sendOnlineProcessResult(Encoding.ASCII.GetBytes("00"), Util.HexToBin("910A11223344556677883030"));
            object[] result = LISTENER.next("onlineRespose");
            // The callback arguments are index45A, index5F34 and data. Tag 8A in the data carries
            // back 3030, the ASCII "00" that was sent.
            Assert.Equal(0, result[1]);
            Assert.Equal("01", Util.BinToHex((byte[])result[2]));
            Assert.Equal("9F2701408A023030", Util.BinToHex((byte[])result[3]));
        }

        [Fact]
        public void testMassDataSucceedsWhenTheLengthIsEchoed()
        {
            // This sends 1000 zero bytes. Success is reported as type 11 once the Terminal echoes
            // the length.
            CONTROLLER.testMassData(new byte[1000]);
            assertSuccess(11);
        }

        [Fact]
        public void keysAreLoadedIntoTheTerminal()
        {
            // Keys are stored by name: KEK, MK plus a two-digit index, DUKPT and KSN plus the
            // index, and SK plus a two-digit index. downloadDUKPT reports the same success type 20
            // as downloadMK.
            CONTROLLER.downlaodKEK(0, Util.HexToBin("11111111111111112222222222222222"), CMAC);
            assertSuccess(19);
            CONTROLLER.downloadMK(0, 1, Util.HexToBin("33333333333333334444444444444444"), CMAC);
            assertSuccess(20);
            CONTROLLER.downloadDUKPT(0, 12, "FFFF9876543210E00000", Util.HexToBin("6AC292FAA1315B4D858AB3A3D7D5933A"), CMAC);
            assertSuccess(20);
            CONTROLLER.downloadSK(0, 1, 2, Util.HexToBin("55555555555555556666666666666666"), CMAC);
            assertSuccess(21);
            Assert.Equal("11111111111111112222222222222222", TERMINAL.Keys["KEK"]);
            Assert.Equal("33333333333333334444444444444444", TERMINAL.Keys["MK01"]);
            Assert.Equal("6AC292FAA1315B4D858AB3A3D7D5933A", TERMINAL.Keys["DUKPT12"]);
            Assert.Equal("FFFF9876543210E00000", TERMINAL.Keys["KSN12"]);
            Assert.Equal("55555555555555556666666666666666", TERMINAL.Keys["SK02"]);
        }

        [Fact]
        public void aDeviceErrorStatusReachesOnErrorWithItsCode()
        {
            // The Terminal answers with status 0x35. onError gets that code, and the message shows
            // it as the hex digits 35.
            TERMINAL.FailStatus = 0x35;
            CONTROLLER.getBatteryPower();
            object[] error = LISTENER.next("onError");
            Assert.Equal(0x35, error[1]);
            Assert.Equal("getElectricQuantity error, error code: 35", error[2]);
        }

        [Fact]
        public void aCallWhileOneIsPendingIsRefusedWith204()
        {
            CONTROLLER.getBatteryPower();
            // This call comes before the battery callback, so it is refused with ERROR_CODE_204.
            // The first call still completes afterwards.
            CONTROLLER.getTerminalDateTime();
            Assert.Equal(ErrorCode.ERROR_CODE_204, LISTENER.next("onError")[1]);
            LISTENER.next("onGetBatteryPower");
        }
    }
}
