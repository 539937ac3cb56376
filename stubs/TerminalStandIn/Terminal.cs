// STAND-IN for the I9 / M6 Plus card terminal: not part of the SDK and not a real device. It
// answers every command that the SDK sends over a pseudo-terminal, in the layout that the SDK's
// workers read, from state of its own: identity, stored AIDs and CA keys, clock, auto power-off,
// keys (kept as sent, not unwrapped), battery level and one card that it presents a moment after a
// card read starts.
using bravaZo;
using bravaZo.TLVprocess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace TerminalStandIn
{
    /// <summary>
    /// The terminal stand-in. Every reply carries the command code it answers; most are laid out
    /// as [type, code, code, status, lenHi, lenLo, data…], the key and mass-data replies put their
    /// status at index 5. Working key type 01 is the PIN key and 02 the MAC key.
    /// </summary>
    public class Terminal
    {
        public static readonly string TERMINAL_NO = "00000123";
        public static readonly string TSN = "5A4D000000009001";
        public static readonly string SOFT_VERSION = "V1.0.8";
        public static readonly string KERNEL_VERSION = "EMV-L2 4.3";
        public static readonly string HARDWARE_VERSION = "HW-2.1";
        public static readonly string BLUETOOTH_NAME = "STANDIN-9001";
        public static readonly string CARD_NO = "5413330000000019";
        public static readonly string CARD_EXPIRY = "2812";
        public static readonly string CARD_AID = "A0000000041010";
        public static readonly string CARD_PIN = "1234";
        public static readonly string ATR = "3B6800000073C84012009000";

        /// <summary>
        /// Statuses of its own for a request it cannot serve.
        /// </summary>
        public static readonly byte STATUS_BAD_DATA = 0xE1;
        public static readonly byte STATUS_NO_KEY = 0xE2;
        public static readonly byte STATUS_NO_CARD = 0xE3;
        public static readonly byte STATUS_UNKNOWN = 0xFE;

        private readonly PseudoTerminal mPty = new PseudoTerminal();
        private TimeSpan mClockOffset = TimeSpan.Zero;
        private bool mPowered;
        private int mTradeId;

        /// <summary>
        /// The path that the SDK opens as its serial port.
        /// </summary>
        public string PortName { get { return mPty.SlaveName; } }

        /// <summary>
        /// The I9 terminal information layout: 0 fixed fields behind two bitmaps, 1 TLV.
        /// </summary>
        public int InfoLayout { get; set; }

        /// <summary>
        /// Battery voltage in millivolts, as the terminal reports it.
        /// </summary>
        public int BatteryLevel { get; set; } = 3800;

        /// <summary>
        /// Milliseconds between the start of a card read and the card's data.
        /// </summary>
        public int CardDelay { get; set; } = 600;

        /// <summary>
        /// When not 0, every command is answered with this status and no data.
        /// </summary>
        public byte FailStatus { get; set; }

        /// <summary>
        /// When set, no command is answered.
        /// </summary>
        public bool Silent { get; set; }

        public int AutoShutdown { get; private set; }
        public Dictionary<string, string> Aids { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> CaKeys { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Keys { get; } = new Dictionary<string, string>();

        public Terminal(int infoLayout)
        {
            InfoLayout = infoLayout;
            Thread th = new Thread(run);
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Reads frames: 0x02, a two-byte length, the payload and 0x03. A request that it cannot
        /// read is answered with STATUS_BAD_DATA.
        /// </summary>
        private void run()
        {
            while (true)
            {
                if (mPty.readByte() != 0x02)
                {
                    continue;
                }
                int len = mPty.readByte() * 256 + mPty.readByte();
                byte[] payload = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    payload[i] = (byte)mPty.readByte();
                }
                if (mPty.readByte() != 0x03 || len < 3 || Silent)
                {
                    continue;
                }
                try
                {
                    answer(payload);
                }
                catch (Exception)
                {
                    send(payload[0], Util.BinToHex(payload[1..3]), error(STATUS_BAD_DATA));
                }
            }
        }

        private void answer(byte[] payload)
        {
            string code = Util.BinToHex(payload[1..3]);
            if (FailStatus != 0)
            {
                send(payload[0], code, FailStatus, 0, 0);
                return;
            }
            switch (code)
            {
                case "091B":
                    send((byte)InfoLayout, code, ok(InfoLayout == 0 ? fixedInfo() : tlvInfo()));
                    break;
                case "0200":
                    send(0, code, ok(tlvInfo()));
                    break;
                case "0907":
                    ++mTradeId;
                    send(0, code, ok());
                    break;
                case "02A0":
                    readCard(code, body(payload, 4));
                    break;
                case "0922":
                    send(0, code, parameters(body(payload, 4)));
                    break;
                case "0908":
                    AutoShutdown = payload[6];
                    send(0, code, ok());
                    break;
                case "0931":
                    send(0, code, setClock(body(payload, 4)));
                    break;
                case "0932":
                    send(0, code, ok(Util.HexToBin((DateTime.Now + mClockOffset).ToString("yyyyMMddHHmmss"))));
                    break;
                case "02E0":
                    mPowered = true;
                    byte[] atr = Util.HexToBin(ATR);
                    send(0, code, new byte[] { 0x00, (byte)atr.Length, payload[6] }.Concat(atr).ToArray());
                    break;
                case "02E1":
                    mPowered = false;
                    send(0, code, ok());
                    break;
                case "02E2":
                    send(0, code, apdu(body(payload, 4)));
                    break;
                case "0913":
                    send(0, code, ok(new byte[] { (byte)(BatteryLevel / 256), (byte)(BatteryLevel % 256) }));
                    break;
                case "0206":
                    send(0, code, mac(body(payload, 4)));
                    break;
                case "0220":
                    send(0, code, pin(body(payload, 4)));
                    break;
                case "02A1":
                    send(0, code, online(body(payload, 4)));
                    break;
                case "09FF":
                    send(0, code, payload[3], 0x00, 0x00, 0x00, 0x02, payload[4], payload[5]);
                    break;
                case "020D":
                case "020E":
                case "020F":
                    send(0, code, payload[3], 0x00, key(code, body(payload, 4)), 0x00, 0x00);
                    break;
                default:
                    send(payload[0], code, STATUS_UNKNOWN, 0, 0);
                    break;
            }
        }

        private void send(byte type, string code, params byte[] rest)
        {
            byte[] payload = new byte[] { type }.Concat(Util.HexToBin(code)).Concat(rest).ToArray();
            mPty.write(new byte[] { 0x02, (byte)(payload.Length / 256), (byte)(payload.Length % 256) }
                    .Concat(payload).Append((byte)0x03).ToArray());
        }

        /// <summary>
        /// Status 00, a two-byte length and the data.
        /// </summary>
        private static byte[] ok(params byte[] data)
        {
            return new byte[] { 0x00, (byte)(data.Length / 256), (byte)(data.Length % 256) }.Concat(data).ToArray();
        }

        private static byte[] error(byte status)
        {
            return new byte[] { status, 0x00, 0x00 };
        }

        /// <summary>
        /// The data behind the two-byte length that stands at offset in a request.
        /// </summary>
        private static byte[] body(byte[] payload, int offset)
        {
            int len = payload[offset] * 256 + payload[offset + 1];
            return payload[(offset + 2)..(offset + 2 + len)];
        }

        private static string find(List<TlvData> list, string tag)
        {
            TlvData tlvData = list.FirstOrDefault(t => t.Tag == tag);
            return tlvData == null ? null : tlvData.Value;
        }

        private static string ascii(string hex)
        {
            return Encoding.ASCII.GetString(Util.HexToBin(hex));
        }

        /// <summary>
        /// Fixed layout: terminal type, a skipped byte, two bitmaps, then one length-prefixed field
        /// for each set bit: terminal number, software version and Bluetooth name; TSN, kernel and
        /// hardware version.
        /// </summary>
        private static byte[] fixedInfo()
        {
            List<byte> info = new List<byte> { 0x01, 0x00, 0x07, 0x07 };
            foreach (byte[] field in new byte[][] { Util.HexToBin(TERMINAL_NO), Encoding.ASCII.GetBytes(SOFT_VERSION),
                    Encoding.ASCII.GetBytes(BLUETOOTH_NAME), Util.HexToBin(TSN), Encoding.ASCII.GetBytes(KERNEL_VERSION),
                    Encoding.ASCII.GetBytes(HARDWARE_VERSION) })
            {
                info.Add((byte)field.Length);
                info.AddRange(field);
            }
            return info.ToArray();
        }

        private static byte[] tlvInfo()
        {
            return Util.HexToBin(new TlvData("1F80", TSN).toHex()
                    + new TlvData("1F83", Util.strToAcsII(BLUETOOTH_NAME)).toHex()
                    + new TlvData("1F84", Util.strToAcsII(SOFT_VERSION)).toHex()
                    + new TlvData("1F86", Util.strToAcsII(KERNEL_VERSION)).toHex()
                    + new TlvData("1F88", Util.strToAcsII(HARDWARE_VERSION)).toHex()
                    + new TlvData("1F44", TERMINAL_NO).toHex());
        }

        /// <summary>
        /// Answers "waiting for card" at once; after CardDelay the card is inserted and its data
        /// follows, built from the card and the request's amount (1F08), transaction type and
        /// currency (9C and 5F2A inside 1F09). A stop in between cancels it.
        /// </summary>
        private void readCard(string code, byte[] tradeData)
        {
            List<TlvData> trade = Field55Test.parseFiled55Data(Util.BinToHex(tradeData));
            List<TlvData> emvData = Field55Test.parseFiled55Data(find(trade, "1F09"));
            string cardData = new TlvData("1F41", "01").toHex()
                    + new TlvData("1F51", Util.strToAcsII(CARD_NO)).toHex()
                    + new TlvData("1F4E", Util.strToAcsII(CARD_EXPIRY)).toHex()
                    + new TlvData("5A", CARD_NO).toHex()
                    + new TlvData("5F24", CARD_EXPIRY + "31").toHex()
                    + new TlvData("9F02", ascii(find(trade, "1F08")).PadLeft(12, '0')).toHex()
                    + new TlvData("9C", find(emvData, "9C")).toHex()
                    + new TlvData("5F2A", find(emvData, "5F2A")).toHex();
            int tradeId = ++mTradeId;
            send(0, code, 0x80);
            Thread th = new Thread(() => {
                Thread.Sleep(CardDelay / 2);
                if (tradeId == mTradeId)
                {
                    send(0, code, 0x84);
                }
                Thread.Sleep(CardDelay / 2);
                if (tradeId == mTradeId)
                {
                    send(0, code, ok(Util.HexToBin(cardData)));
                }
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Operation bytes 1,1 store an AID by its 9F06, 1,0 clear the AIDs, 0,1 store a CA key by
        /// its RID and index (9F06 and 9F22), 0,0 clear the CA keys.
        /// </summary>
        private byte[] parameters(byte[] data)
        {
            string tlv = Util.BinToHex(data[2..]);
            List<TlvData> list = Field55Test.parseFiled55Data(tlv);
            if (data[0] == 1 && data[1] == 0)
            {
                Aids.Clear();
            }
            else if (data[0] == 0 && data[1] == 0)
            {
                CaKeys.Clear();
            }
            else if (find(list, "9F06") == null)
            {
                return error(STATUS_BAD_DATA);
            }
            else if (data[0] == 1)
            {
                Aids[find(list, "9F06")] = tlv;
            }
            else
            {
                CaKeys[find(list, "9F06") + find(list, "9F22")] = tlv;
            }
            return ok();
        }

        /// <summary>
        /// The clock is set as seven BCD bytes, yyyyMMddHHmmss, and runs on from there.
        /// </summary>
        private byte[] setClock(byte[] data)
        {
            DateTime time;
            if (!DateTime.TryParseExact(Util.BinToHex(data), "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out time))
            {
                return error(STATUS_BAD_DATA);
            }
            mClockOffset = time - DateTime.Now;
            return ok();
        }

        /// <summary>
        /// Each command of the block (a count, then per command its length, 0x30 and its bytes) is
        /// answered with a status word: SELECT of the card's AID 9000, of another 6A82, anything
        /// else 6D00. The reply block is the count as BCD and each answer with its length.
        /// </summary>
        private byte[] apdu(byte[] data)
        {
            if (!mPowered)
            {
                return error(STATUS_NO_CARD);
            }
            int count = data[1];
            List<byte> block = new List<byte> { (byte)((count / 10) * 16 + count % 10) };
            int pos = 2;
            for (int i = 0; i < count; i++)
            {
                byte[] command = data[(pos + 2)..(pos + 1 + data[pos])];
                pos += 1 + data[pos];
                bool select = command[1] == 0xA4;
                bool cardAid = select && command.Length > 5 && Util.BinToHex(command[5..(5 + command[4])]) == CARD_AID;
                block.Add(2);
                block.AddRange(Util.HexToBin(!select ? "6D00" : cardAid ? "9000" : "6A82"));
            }
            return ok(block.ToArray());
        }

        /// <summary>
        /// The 8-byte blocks of the data (the last padded with zeros) XORed together, then
        /// encrypted with the MAC key by two-key 3DES.
        /// </summary>
        private byte[] mac(byte[] data)
        {
            string key;
            if (!Keys.TryGetValue("SK02", out key))
            {
                return error(STATUS_NO_KEY);
            }
            byte[] xor = new byte[8];
            for (int i = 0; i < data.Length; i++)
            {
                xor[i % 8] ^= data[i];
            }
            return ok(DESEncrypt.DesEncrypt2(xor, Util.HexToBin(key)));
        }

        /// <summary>
        /// The card holder "enters" CARD_PIN. The block is ISO 9564 format 0 with the PAN sent as
        /// ASCII (the card's when none is sent), encrypted with the PIN key by two-key 3DES.
        /// </summary>
        private byte[] pin(byte[] data)
        {
            string key;
            if (!Keys.TryGetValue("SK01", out key))
            {
                return error(STATUS_NO_KEY);
            }
            string pan = data.Length > 0 ? Encoding.ASCII.GetString(data) : CARD_NO;
            byte[] pinField = Util.HexToBin(("0" + CARD_PIN.Length + CARD_PIN).PadRight(16, 'F'));
            byte[] panField = Util.HexToBin("0000" + pan.Substring(pan.Length - 13, 12));
            byte[] block = pinField.Zip(panField, (a, b) => (byte)(a ^ b)).ToArray();
            return ok(DESEncrypt.DesEncrypt2(block, Util.HexToBin(key)));
        }

        /// <summary>
        /// The host's answer code (8A) "00" approves: the card then reports index 0 and cryptogram
        /// type 40 (9F27), else index 1 and type 00. The reply is the index, the length and value
        /// of the PAN sequence number (5F34) and the card's TLV data.
        /// </summary>
        private byte[] online(byte[] data)
        {
            string answerCode = find(Field55Test.parseFiled55Data(Util.BinToHex(data)), "8A");
            bool approved = answerCode == Util.strToAcsII("00");
            byte[] cardData = Util.HexToBin(new TlvData("9F27", approved ? "40" : "00").toHex() + new TlvData("8A", answerCode).toHex());
            return ok(new byte[] { (byte)(approved ? 0 : 1), 0x01, 0x01 }.Concat(cardData).ToArray());
        }

        /// <summary>
        /// Stores a key from its TLV: 1F05 header (kind, encryption type, index, key type), 1F10
        /// the key, 1F06 a DUKPT's KSN. Names: KEK, MK + index, DUKPT + index (and KSN + index),
        /// SK + key type.
        /// </summary>
        private byte key(string code, byte[] data)
        {
            List<TlvData> list = Field55Test.parseFiled55Data(Util.BinToHex(data));
            string header = find(list, "1F05");
            string key = find(list, "1F10");
            if (header == null || key == null)
            {
                return STATUS_BAD_DATA;
            }
            string index = header.Substring(4, 2);
            if (code == "020D")
            {
                Keys["KEK"] = key;
            }
            else if (code == "020F")
            {
                Keys["SK" + header.Substring(6, 2)] = key;
            }
            else if (header.StartsWith("02"))
            {
                Keys["MK" + index] = key;
            }
            else
            {
                Keys["DUKPT" + index] = key;
                Keys["KSN" + index] = find(list, "1F06");
            }
            return 0x00;
        }
    }
}
