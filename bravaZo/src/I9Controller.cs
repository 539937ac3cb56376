/*
 * Sends commands to a card terminal and turns its replies into listener callbacks. Each request
 * method builds a frame from a fixed header, usually followed by a two-byte big-endian length and
 * a payload, and passes it to SendData. It then starts a background thread that polls every 20 ms
 * for the reply. The nested DataReceive callback strips each incoming frame and stores its command
 * code and payload in the singleton's command and data fields; a wait accepts the reply once
 * command equals bytes 1 and 2 of its own header in hex, reads the status byte, reports to the
 * TerminalInfoListstener and, on most paths, clears both fields. The reading flag lets one request
 * run at a time: other methods refuse with ERROR_CODE_204 while it is set, but stopTrade and
 * powerOffAPDU skip that check and clear it.
 */
using bravaZo.bean;
using bravaZo.TLVprocess;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace bravaZo
{
    /// <summary>
    /// Singleton whose instance fields (command, data, reading, apduStatus) are shared by the
    /// calling thread, the receive callback and one background wait thread per request. Replies are
    /// matched to requests only by command code, so the reading flag is what keeps two waits on the
    /// same fields from running at once.
    /// </summary>
    public class I9Controller : SDKController 
    {

        /// <summary>
        /// Receives every result, error and timeout. It is set once in the constructor, so the
        /// listener passed to any later GetInstance call is ignored.
        /// </summary>
        private TerminalInfoListstener mTerminalInfoListstener;
        /// <summary>
        /// Created by the first GetInstance call. DataReceive has no reference of its own and
        /// writes each reply into this instance's command and data fields through it.
        /// </summary>
        public static I9Controller mInstance = null;
        /// <summary>
        /// Upper-case hex command code of the last reply, written by DataReceive. A wait compares
        /// it with characters 2 to 5 of its header's hex, that is header bytes 1 and 2; for a
        /// header 11 22 33 the expected code is "2233".
        /// </summary>
        private string command;
        /// <summary>
        /// Payload of the last reply after DataReceive strips its framing. Waits read the status
        /// byte from it, at index 3 or at index 5 for a few commands, and set it to null once
        /// handled so the same reply is not parsed a second time.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Default reply wait in milliseconds. Divided by TIME_INTERVAT it gives 3000 / 20 = 150
        /// polls; startEmvProcess and powerOnAPDU add their own timeout, in seconds, on top.
        /// </summary>
        private static readonly int TIME_OUT = 3000;
        /// <summary>
        /// Sleep in milliseconds between two checks of command and data by a wait thread.
        /// </summary>
        private static readonly int TIME_INTERVAT = 20;
        /// <summary>
        /// Busy flag, set when a request is sent and cleared when its wait thread ends. While set,
        /// most public methods report ERROR_CODE_204 and return; clearing it from another method
        /// makes every wait whose loop tests it leave at its next poll.
        /// </summary>
        private bool reading = false;
        /// <summary>
        /// Set by powerOnAPDU when its power-on confirmation arrives and cleared by powerOffAPDU
        /// before it sends; powerOffAPDU's wait leaves without reporting a result if it finds the
        /// flag set again.
        /// </summary>
        private bool apduStatus;

        /// <summary>
        /// Returns the single controller, creating it and its DataReceive on the first call.
        /// mInstance is assigned before DataInterface1, so the instance the receiver writes into
        /// already exists when the receiver is attached.
        /// </summary>
        public static I9Controller GetInstance(TerminalInfoListstener terminalInfoListstener)
        {
            if (mInstance == null)
            {
                mInstance = new I9Controller(terminalInfoListstener);
                // DataReceive is the type that fills command and data for the wait loops; without
                // it attached, no wait would see a reply and every request would end in onTimeOut.
                mInstance.DataInterface1 = new DataReceive();
            }
            return mInstance;
        }
        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private I9Controller(TerminalInfoListstener terminalInfoListstener)
        {
            this.mTerminalInfoListstener = terminalInfoListstener;
        }

        /// <summary>
        /// True when buffer holds count bytes starting at offset. Written as offset &lt;= Length -
        /// count rather than offset + count &lt;= Length so a large count cannot overflow int. A
        /// negative count, including the -1 the parsers use for a missing length field, gives
        /// false. Example: Length 10, offset 8: count 2 passes, count 3 fails; count 0 passes for
        /// any offset up to 10.
        /// </summary>
        internal static bool HasBytes(byte[] buffer, int offset, int count)
        {
            return buffer != null && offset >= 0 && count >= 0 && offset <= buffer.Length - count;
        }

        /// <summary>
        /// Fills terminalInfo from the TLV text of a terminal information reply. The M6 Plus
        /// controller decodes its reply with it too.
        /// </summary>
        internal static void setTerminalInfo(TerminalInfo terminalInfo, string dataStr)
        {
            // Tags are compared after ToUpper, so "1f80" matches "1F80". Tags not listed are
            // skipped and a repeated tag overwrites the earlier value. 1F80, 1F82, 1F87, 1F89 and
            // 1F44 are kept as the hex text the parser returns; the others are turned from hex
            // into bytes and read as ASCII.
            List<TlvData> dataList = Field55Test.parseFiled55Data(dataStr);
            foreach (TlvData tlvData in dataList)
            {

                if ("1F80".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setTsn(tlvData.getValue());
                }
                else if ("1F81".Equals(tlvData.getTag().ToUpper()))
                {
                    // Example of the ASCII decoding: a value "3132" becomes bytes 0x31 0x32 and
                    // then the string "12".
                    terminalInfo.setBluetoothMAC(Encoding.ASCII.GetString(Util.HexToBin(tlvData.getValue())));
                }
                else if ("1F82".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setBluetoothVersion(tlvData.getValue());
                }
                else if ("1F83".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setBluetoothName(Encoding.ASCII.GetString(Util.HexToBin(tlvData.getValue())));
                }
                else if ("1F84".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setSoftVersion(Encoding.ASCII.GetString(Util.HexToBin(tlvData.getValue())));
                }
                else if ("1F85".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setSoftVersionDate(Encoding.ASCII.GetString(Util.HexToBin(tlvData.getValue())));
                }
                else if ("1F86".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setKernelVersion(Encoding.ASCII.GetString(Util.HexToBin(tlvData.getValue())));
                }
                else if ("1F87".Equals(tlvData.getTag().ToUpper()))
                {
                    // Kept as hex text, unlike the other date tag 1F85, which is decoded to ASCII.
                    terminalInfo.setKernelDate(tlvData.getValue());
                }
                else if ("1F88".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setHardwareVer(Encoding.ASCII.GetString(Util.HexToBin(tlvData.getValue())));
                }
                else if ("1F89".Equals(tlvData.getTag().ToUpper()))
                {
                    terminalInfo.setFirmwareVer(tlvData.getValue());
                }
                else if ("1F44".Equals(tlvData.getTag().ToUpper()))
                {
                    // The same tag fills the terminal number in card replies; here it is stored as
                    // hex text.
                    terminalInfo.setTerminalNo(tlvData.getValue());
                }
            }
        }

        /// <summary>
        /// Fills cardInfo from the TLV block of a card read reply. The M6 Plus controller decodes
        /// its card data with it too.
        /// </summary>
        internal static void setCardInfo(CardInfo cardInfo, string tmpdataStr)
        {
            // The whole hex block is kept in EMVData1 before parsing, so it stays available even
            // for tags this method does not map to a field.
            cardInfo.EMVData1 = tmpdataStr;
            List<TlvData> tlvDataList = Field55Test.parseFiled55Data(tmpdataStr);
            foreach (TlvData tlvData in tlvDataList)
            {
                // 1F40, 1F47, 1F48, 1F4F and 1F50 are turned back into byte arrays; 1F4E and 1F51
                // are decoded to ASCII; 1F41 and 1F46 are parsed as decimal numbers; the remaining
                // tags stay hex text.
                if ("1F40".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.OriginalTrack = Util.hexStringToByteArray(tlvData.Value);
                }
                else if ("1F41".Equals(tlvData.Tag.ToUpper()))
                {
                    // The first two characters are read as a decimal number, not hex. Example:
                    // value "13" gives 13, so CardType = 13 & 0x07 = 5 and OnOrOff = 13 & 0x08 =
                    // 8.
                    int cardType = int.Parse(tlvData.Value.Substring(0, 2));
                    cardInfo.CardType = cardType & 0x07;
                    cardInfo.OnOrOff = (byte)(cardType & 0x08);
                    // The two extra fields are read only when at least six characters are present,
                    // so a two-character value leaves NfcCompany and TradeChannel at their
                    // previous values.
                    if (tlvData.Value.Length >= 6)
                    {
                        // Each character is parsed as one decimal digit. Example: value "130502"
                        // gives NfcCompany (0 & 0x10) + 5 = 5 and TradeChannel (0 & 0x10) + 2 = 2.
                        cardInfo.NfcCompany = (byte)((int.Parse(tlvData.Value.Substring(2, 1)) & 0x10)
                                + int.Parse(tlvData.Value.Substring(3, 1)));
                        cardInfo.TradeChannel = (byte)((int.Parse(tlvData.Value.Substring(4, 1)) & 0x10)
                                + int.Parse(tlvData.Value.Substring(5, 1)));
                    }
                }
                else if ("1F42".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.ControlModel = tlvData.Value;
                }
                else if ("1F44".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.TerimalNo = tlvData.Value;
                }
                else if ("1F46".Equals(tlvData.Tag.ToUpper()))
                {
                    // Parsed with int.Parse as a decimal integer; a non-numeric value throws a
                    // FormatException out of setCardInfo.
                    cardInfo.NfcTradeRespose = int.Parse(tlvData.Value);
                }
                else if ("1F47".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.Tracks = Util.hexStringToByteArray(tlvData.Value);
                }
                else if ("1F48".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.IcTracks = Util.hexStringToByteArray(tlvData.Value);
                }
                else if ("1F4D".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.PAN1 = tlvData.Value;
                }
                else if ("1F4E".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.CardexpiryDate = Encoding.ASCII.GetString(Util.HexToBin(tlvData.Value));
                }
                else if ("1F4F".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.Tracklength = Util.hexStringToByteArray(tlvData.Value);
                }
                else if ("1F50".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.OriginalTracklength = Util.hexStringToByteArray(tlvData.Value);
                    logger.error(Util.BinToHex(cardInfo.OriginalTracklength));
                }
                else if ("1F51".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.CardNo = Encoding.ASCII.GetString(Util.HexToBin(tlvData.Value));
                }
                else if ("1F52".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.CardSerial1 = tlvData.Value;
                }
                else if ("1F53".Equals(tlvData.Tag.ToUpper()))
                {
                    cardInfo.CVM1 = tlvData.Value;
                }
                else if ("1F56".Equals(tlvData.Tag.ToUpper()))
                {
                    // The KSN goes through setKSN rather than a property assignment; the value
                    // passed is the hex text from the TLV block.
                    cardInfo.setKSN(tlvData.Value);
                }
            }
        }

        /// <summary>
        /// Sends the fixed GET_TERMINAL_TYPE frame and waits about 3 s on a background thread. The
        /// reply goes to getTerminalInfo with its first byte as the layout selector; every outcome
        /// reaches the listener, nothing is returned.
        /// </summary>
        public void GetTerminalInfo()
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            // Set before sending, so a second call made while this request is in flight is refused
            // with ERROR_CODE_204.
            reading = true;
            SendData(I9Constant.GET_TERMINAL_TYPE);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                // The loop leaves early if reading is cleared elsewhere, for example by stopTrade;
                // isTimeOut then stays true and onTimeOut is still reported.
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    // The expected code is recomputed on each poll from the header bytes. data
                    // must also be non-null, because DataReceive writes command before data.
                    if (Util.BinToHex(I9Constant.GET_TERMINAL_TYPE).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        getTerminalInfo(data[0], data);
                        isTimeOut = false;
                        // Clearing both fields marks the reply as consumed, so it cannot satisfy a
                        // later wait for the same command.
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                // Cleared after a reply or a timeout so the next request can be sent.
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Parses a terminal information reply. data[3] is the status; on 0x00 the ver byte,
        /// data[0], selects a bitmap layout (0x00) or a TLV layout (0x01). Parse errors in either
        /// layout go to onError and return before onGetTerminalInfo.
        /// </summary>
        private void getTerminalInfo(int ver, byte[] data)
        {
            string dataStr = Util.BinToHex(data);
            // Dropping 12 hex characters skips the first six bytes. The bitmap branch only logs
            // this string; the TLV branch rebuilds it the same way before parsing.
            dataStr = dataStr.Substring(12);
            logger.error("onGetTerminalInfo contentDataStr: " + dataStr);
            // Index 3 holds the status byte; any non-zero value is passed to onError as the error
            // code.
            int pos = 3;
            if (data[pos] == 0x00)
            {
                logger.error("ver: " + ver);
                ++pos;
                TerminalInfo terminalInfo = new TerminalInfo();
                // Any ver other than 0x00 or 0x01 skips both branches, so the listener receives a
                // TerminalInfo with no fields set.
                if (ver == 0x00)
                {
                    try
                    {
                        // Moves to index 6, the terminal type byte. The byte after it is skipped,
                        // so the two flag bytes sit at indexes 8 and 9 and the fields start at
                        // index 10.
                        pos += 2;
                        int terminalType = data[pos];
                        terminalInfo.TerminalType = terminalType;
                        ++pos;
                        ++pos;

                        // Each set bit of dataFlag, then of dataFlag2, announces one field, read
                        // in bit order from 0x01 upward as a one-byte length and that many bytes;
                        // a clear bit means the field is absent and takes no bytes. Example:
                        // dataFlag 0x05 with bytes 02 12 34 03 41 42 43 from index 10 gives
                        // TerminalNo "1234" and BluetoothName "ABC".
                        int dataFlag = data[pos];
                        ++pos;
                        int dataFlag2 = data[pos];
                        ++pos;
                        logger.error("dataFlag: " + Util.BinToHex(new byte[] { (byte)dataFlag }));
                        logger.error("dataFlag2: " + Util.BinToHex(new byte[] { (byte)dataFlag2 }));
                        if ((dataFlag & 0x01) == 0x01)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            // If a length runs past the end of data, Array.Copy throws and the
                            // catch below reports ERROR_CODE_203 without calling
                            // onGetTerminalInfo.
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            // Kept as hex, like Tsn, CpuSn and CSN; every other field in this
                            // layout is read as ASCII.
                            terminalInfo.TerminalNo = Util.BinToHex(tmpData);
                        }
                        if ((dataFlag & 0x02) == 0x02)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.SoftVersion = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag & 0x04) == 0x04)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.BluetoothName = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag & 0x08) == 0x08)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.BluetoothVersion = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag & 0x10) == 0x10)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.BluetoothMAC = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag & 0x20) == 0x20)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.SoftVersionDate = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag & 0x40) == 0x40)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.MerchaantNo = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag & 0x80) == 0x80)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.ProtocolType = Encoding.ASCII.GetString(tmpData);
                        }

                        // dataFlag2's fields follow all of dataFlag's, so their positions depend
                        // on every bit set in the first flag byte.
                        if ((dataFlag2 & 0x01) == 0x01)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.Tsn = Util.BinToHex(tmpData); 
                        }
                        if ((dataFlag2 & 0x02) == 0x02)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.KernelVer = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag2 & 0x04) == 0x04)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.HardwareVer = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag2 & 0x08) == 0x08)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.FirmwareVer = Encoding.ASCII.GetString(tmpData);
                        }
                        if ((dataFlag2 & 0x10) == 0x10)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.CpuSn = Util.BinToHex(tmpData);
                        }
                        if ((dataFlag2 & 0x20) == 0x20)
                        {
                            int dataLen = data[pos];
                            ++pos;
                            byte[] tmpData = new byte[dataLen];
                            Array.Copy(data, pos, tmpData, 0, dataLen);
                            pos += dataLen;
                            terminalInfo.CSN = Util.BinToHex(tmpData);
                        }
                    }
                    catch (System.Exception)
                    {
                        // The catch covers every read of the bitmap layout, so a short reply
                        // becomes ERROR_CODE_203 rather than an exception on the wait thread.
                        mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                        return;
                    }
                }
                else if (ver == 0x01)
                {
                    try
                    {
                        // In this layout the TLV block starts at byte 6, directly after the header
                        // bytes the substring drops.
                        dataStr = Util.BinToHex(data);
                        dataStr = dataStr.Substring(12);
                        logger.error("onGetTerminalInfo contentDataStr: " + dataStr);
                        // setTerminalInfo fills only the fields whose tags it knows; the rest of
                        // terminalInfo keeps its defaults.
                        setTerminalInfo(terminalInfo, dataStr);
                    }
                    catch (System.Exception)
                    {
                        // On a TLV parse failure only the error is reported.
                        mTerminalInfoListstener.onError(data[pos], "onGetTerminalInfo error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        return;
                    }
                }
                // Reached for both layouts when their fields were read.
                mTerminalInfoListstener.onGetTerminalInfo(terminalInfo);
            }
            else
            {
                // The status byte becomes the listener's error code. Example: status 0x05 gives
                // onError(5, ...) with "05" at the end of the message.
                mTerminalInfoListstener.onError(data[pos], "onGetTerminalInfo error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
            }
        }

        /// <summary>
        /// Sends STOP_TRADE without checking reading and clears reading first, so a running wait
        /// leaves its loop at the next poll: startEmvProcess then ends silently, while the other
        /// waits still report onTimeOut. Because reading is not set here, another request can be
        /// started while this one waits.
        /// </summary>
        public void stopTrade()
        {
            reading = false;
            SendData(I9Constant.STOP_TRADE);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                // Not gated by reading, because this method clears reading itself and still has to
                // wait for its own reply.
                while (i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.STOP_TRADE).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        stopTrade(data);
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                // Clearing reading here also ends the wait of any request started after stopTrade
                // was called.
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// Status at index 3: 0x00 reports onStopTradeSuccess, any other byte goes to onError as
        /// the code.
        /// </summary>
        private void stopTrade(byte[] data)
        {
            int pos = 3;
            if (data[pos] == 0x00)
            {
                mTerminalInfoListstener.onStopTradeSuccess();
            }
            else
            {
                mTerminalInfoListstener.onError(data[pos], "stopTrade error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
            }
        }

        /// <summary>
        /// Starts a card read. The device sends several progress replies on the READ_CARD code
        /// before the final one, so the wait keeps polling after each progress report and stops
        /// only on a final status, a cleared reading flag or the time limit.
        /// </summary>
        public void startEmvProcess(int timeOut, byte[] tradeData)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            // Frame: READ_CARD, one timeout byte, a two-byte length and tradeData. Example: 300
            // bytes of tradeData give 300 / 256 = 1 and 300 % 256 = 44, sent as 01 2C. timeOut is
            // cast to a byte, so values above 255 wrap.
            byte[] sendData = new byte[I9Constant.READ_CARD.Length + 1 + 2 + tradeData.Length];
            Array.Copy(I9Constant.READ_CARD, 0, sendData, 0, I9Constant.READ_CARD.Length);
            sendData[I9Constant.READ_CARD.Length] = (byte)timeOut;
            sendData[I9Constant.READ_CARD.Length + 1] = (byte)(tradeData.Length / 256);
            sendData[I9Constant.READ_CARD.Length + 2] = (byte)(tradeData.Length % 256);
            Array.Copy(tradeData, 0, sendData, I9Constant.READ_CARD.Length + 3, tradeData.Length);
            logger.error("startEmvProcess sendCmd: " + Util.BinToHex(sendData));
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                // The wait covers the device timeout plus the default: timeOut 60 gives (3000 +
                // 60000) / 20 = 3150 polls, about 63 s.
                int time = (TIME_OUT + timeOut * 1000) / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    // Progress replies share the READ_CARD code, which is why one request can
                    // match several replies in this loop.
                    if (Util.BinToHex(I9Constant.READ_CARD).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        int pos = 3;
                        // Only replies whose bytes 1 and 2 are 02 A0 are examined; the status is
                        // at index 3.
                        if (data[pos - 2] == 0x02
                                && data[pos - 1] == 0xA0)
                        {
                            // Progress statuses 0x84, 0x88, 0x80 and 0x8A notify the listener,
                            // clear the reply and keep waiting. The poll counter is not reset, so
                            // the total wait stays within the bound computed above.
                            if (data[pos] == 0x84)
                            {
                                mTerminalInfoListstener.onICCardInsertion();
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0x86)
                            {
                                // This status and 0x8B, 0x87 and 0x91 are reported as
                                // ERROR_CODE_213 with the reply in hex, yet the wait continues, so
                                // a later reply can still complete the read.
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_213, "startEmvProcess error, data: " + Util.BinToHex(data));
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0x88)
                            {
                                mTerminalInfoListstener.onWaitingPin();
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0x80)
                            {
                                mTerminalInfoListstener.onWaitingcard();
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0x8A)
                            {
                                logger.debug("nfc");
                                mTerminalInfoListstener.onNFCCardDetection();
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0x8B)
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_213, "startEmvProcess error, data: " + Util.BinToHex(data));
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0xD4)
                            {
                                // 0xD4 is final: the error is reported and the wait ends without a
                                // timeout report.
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_213, "startEmvProcess error D4, data: " + Util.BinToHex(data));
                                command = null;
                                data = null;
                                isTimeOut = false;
                                break;
                            }
                            else if (data[pos] == 0x86)
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_213, "startEmvProcess error 86 , data: " + Util.BinToHex(data));
                                command = null;
                                data = null;
                                break;
                            }
                            else if (data[pos] == 0x87)
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_213, "startEmvProcess error 87, data: " + Util.BinToHex(data));
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0x01)
                            {
                                // Status 0x01 is passed on as onTimeOut; isTimeOut is cleared so
                                // the timeout is not reported a second time after the loop.
                                mTerminalInfoListstener.onTimeOut();
                                command = null;
                                data = null;
                                isTimeOut = false;
                                break;
                            }
                            else if (data[pos] == 0x91)
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_213, "startEmvProcess error, data: " + Util.BinToHex(data));
                                command = null;
                                data = null;
                            }
                            else if (data[pos] == 0x00)
                            {
                                // On success the card block follows the status as a two-byte
                                // length and the block itself.
                                CardInfo cardInfo = new CardInfo();
                                // Length of the card TLV block from indexes 4 and 5, big-endian;
                                // -1 when those bytes are missing, which the HasBytes check below
                                // rejects. Example: 01 10 gives 1 * 256 + 16 = 272 bytes starting
                                // at index 6.
                                int tlvDataLen = HasBytes(data, pos + 1, 2) ? (0xFF & data[pos + 1]) * 256 + (0xFF & data[pos + 2]) : -1;
                                logger.debug("readCard tlvDataLen: " + tlvDataLen);
                                pos = pos + 3;
                                // Rejects a block longer than what arrived, so the Array.Copy
                                // below never reads past the end of the reply.
                                if (!HasBytes(data, pos, tlvDataLen))
                                {
                                    mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                                    command = null;
                                    data = null;
                                    isTimeOut = false;
                                    break;
                                }
                                byte[] tmpData = new byte[tlvDataLen];
                                Array.Copy(data, pos, tmpData, 0, tlvDataLen);
                                // setCardInfo parses hex text, so the bytes are converted before
                                // it is called.
                                string tmpdataStr = Util.BinToHex(tmpData);
                                logger.debug("startEmvProcess tlvDataLen: " + tmpData.Length);
                                
                                setCardInfo(cardInfo, tmpdataStr);
                                mTerminalInfoListstener.onReadCard(cardInfo);
                                command = null;
                                data = null;
                                isTimeOut = false;
                                break;
                            }
                            else
                            {
                                // Any other status ends the read, with that byte as the error
                                // code.
                                mTerminalInfoListstener.onError(0xFF & data[pos], "readCard error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                                command = null;
                                data = null;
                                isTimeOut = false;
                                break;
                            }
                        }
                    }
                }
                if (isTimeOut)
                {
                    // A cleared reading flag means another method such as stopTrade ended the
                    // wait, so no timeout is reported in that case.
                    if (reading)
                    {
                        mTerminalInfoListstener.onTimeOut();
                    }
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Sends AUTO_SHUTDOWM followed by a single time byte, with no length field. time is cast
        /// to a byte, so 300 becomes 300 - 256 = 44.
        /// </summary>
        public void setAutomaticShutdown(int time)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            byte[] sendData = new byte[I9Constant.AUTO_SHUTDOWM.Length + 1];
            Array.Copy(I9Constant.AUTO_SHUTDOWM, 0, sendData, 0, I9Constant.AUTO_SHUTDOWM.Length);
            sendData[I9Constant.AUTO_SHUTDOWM.Length] = (byte)time;
            SendData(sendData);
            // The log shows six hex characters, header bytes 1 to 3, while the match below uses
            // four.
            logger.error("Util.BinToHex(I9Constant.AUTO_SHUTDOWM).ToUpper().Substring(2,6)): " + Util.BinToHex(I9Constant.AUTO_SHUTDOWM).ToUpper().Substring(2, 6));
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int count = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < count)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    logger.error("command: " + command);
                    if (Util.BinToHex(I9Constant.AUTO_SHUTDOWM).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        // The overload that takes the reply checks its status and reports
                        // ET_SET_SHUTDWON on success.
                        setAutomaticShutdown(data);
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// Null data gives ERROR_CODE_203; otherwise the status byte at index 3 decides between
        /// onExecuteSuccess and onError.
        /// </summary>
        private void setAutomaticShutdown(byte[] data)
        {
            if (data == null)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                return;
            }
            string dataStr = Util.BinToHex(data);
            logger.error("setAutomaticShutdown dataStr: " + dataStr);
            int pos = 3;
            if (data[pos] == 0x00)
            {
                mTerminalInfoListstener.onExecuteSuccess((int)enmExecuteType.ET_SET_SHUTDWON);
            }
            else
            {
                mTerminalInfoListstener.onError(data[pos], "setAutomaticShutdown error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
            }
        }

        /// <summary>
        /// Sends the date and time as bytes with a two-byte length under SET_TIME; the reply
        /// carries only a status at index 3.
        /// </summary>
        public void setTerminalDateTime(string datetime)
        {
            logger.error("setTerminalDateTime");
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            logger.error("datetime:" + datetime);
            // datetime is treated as hex text. Example: 14 hex characters give 7 bytes and the
            // length bytes 00 07.
            byte[] timeBytes = Util.HexToBin(datetime);
            byte[] sendData = new byte[I9Constant.SET_TIME.Length + 2 + timeBytes.Length];
            Array.Copy(I9Constant.SET_TIME, 0, sendData, 0, I9Constant.SET_TIME.Length);
            int offset = I9Constant.SET_TIME.Length;
            sendData[offset] = (byte)(timeBytes.Length / 256);
            sendData[offset + 1] = (byte)(timeBytes.Length % 256);
            offset += 2;
            Array.Copy(timeBytes, 0, sendData, offset, timeBytes.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    logger.error("command: " + command);
                    if (Util.BinToHex(I9Constant.SET_TIME).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("setTerminalDateTime dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            mTerminalInfoListstener.onExecuteSuccess((int)enmExecuteType.ET_SET_TIME);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "setTerminalDateTime error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        // Set after both success and a device error, so only a missing reply
                        // produces onTimeOut.
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();

        }

        /// <summary>
        /// Sends one AID record: the AID header, a two-byte length, the flag bytes 1 and 1, then
        /// the bytes of getAIDDate().
        /// </summary>
        public void downloadAIDParameters(AIDParameters aIDParameters)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            // Size is the header, two length bytes, two flag bytes and the record.
            byte[] sendData = new byte[I9Constant.AID.Length + 2 + 1 + 1 + aIDParameters.getAIDDate().Length];
            Array.Copy(I9Constant.AID, 0, sendData, 0, I9Constant.AID.Length);
            int offset = I9Constant.AID.Length;
            // The length counts the two flag bytes as well: 100 record bytes give 102, sent as 00
            // 66.
            sendData[offset] = (byte)((aIDParameters.getAIDDate().Length + 2) / 256);
            sendData[offset + 1] = (byte)((aIDParameters.getAIDDate().Length + 2) % 256);
            offset += 2;
            // The four AID and key methods share the AID header and differ in these bytes: 1,1
            // here, 1,0 in clearAIDParameters, 0,1 in downloadPublicKey and 0,0 in clearPublicKey.
            sendData[offset] = 1;
            sendData[offset + 1] = 1;
            offset += 2;
            Array.Copy(aIDParameters.getAIDDate(), 0, sendData, offset,
                    aIDParameters.getAIDDate().Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    logger.error("command: " + command);
                    // All four methods wait on the AID header's code, so their replies look alike;
                    // the reading flag keeps them from overlapping.
                    if (Util.BinToHex(I9Constant.AID).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("downloadAIDParameters dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {

                            mTerminalInfoListstener
                                    .onExecuteSuccess((int)enmExecuteType.ET_DOWNLOAD_AID);

                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "downloadAIDParameters error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Sends a fixed AID record built here, with flag bytes 1 and 0, instead of a caller's
        /// record. The busy check comes first, so a refused call builds nothing.
        /// </summary>
        public void clearAIDParameters()
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            // These literals are the record the device receives for this command; changing any of
            // them changes the bytes returned by getAIDDate() below.
            AIDParameters aIDParameters = new AIDParameters();
            aIDParameters.setAID("A0000000031010");
            aIDParameters.setAppVerNum("0030");
            aIDParameters.setAsi(0);
            aIDParameters.setTacDefault("D84000A800");
            aIDParameters.setTacOnline("D84004F800");
            aIDParameters.setTacDecline("0010000000");
            aIDParameters.setFloorLimit("00002710");
            aIDParameters.setThreshold("00000000");
            aIDParameters.setMaxTargetPercent(0);
            aIDParameters.setTargetPercent(0);
            aIDParameters.setTermDDOL("9F3704");
            aIDParameters.setVlptranslimit("000000010000");
            aIDParameters.setTermcvm_limit("000000010000");
            aIDParameters.setClessofflinelimitamt("000000050000");
            // Set after the record is built and before the frame is sent.
            reading = true;
            byte[] sendData = new byte[I9Constant.AID.Length + 2 + 1 + 1 + aIDParameters.getAIDDate().Length];
            Array.Copy(I9Constant.AID, 0, sendData, 0, I9Constant.AID.Length);
            int offset = I9Constant.AID.Length;
            sendData[offset] = (byte)((aIDParameters.getAIDDate().Length + 2) / 256);
            sendData[offset + 1] = (byte)((aIDParameters.getAIDDate().Length + 2) % 256);
            offset += 2;
            sendData[offset] = 1;
            sendData[offset + 1] = 0;
            offset += 2;
            Array.Copy(aIDParameters.getAIDDate(), 0, sendData, offset,
                    aIDParameters.getAIDDate().Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    logger.error("command: " + command);
                    if (Util.BinToHex(I9Constant.AID).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("clearAIDParameters dataStr: "
                                + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {

                            mTerminalInfoListstener
                                    .onExecuteSuccess((int)enmExecuteType.ET_CLEAR_AID);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "clearAIDParameters error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        // Unlike downloadAIDParameters, command and data are cleared after the
                        // loop, so they are also cleared when the wait times out.
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();

        }

        /// <summary>
        /// Sends one key record from caPublicKey.getPubkey() under the AID header with flag bytes 0
        /// and 1; the length is the record size plus 2 for those flags.
        /// </summary>
        public void downloadPublicKey(CAPublicKey caPublicKey)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            // The full key record is written to the log in hex before the frame is sent.
            logger.error("caPublicKey.getPubkey(): " + Util.BinToHex(caPublicKey.getPubkey()));
            byte[] sendData = new byte[I9Constant.AID.Length + 2 + 1 + 1 + caPublicKey.getPubkey().Length];
            Array.Copy(I9Constant.AID, 0, sendData, 0, I9Constant.AID.Length);
            int offset = I9Constant.AID.Length;
            sendData[offset] = (byte)((caPublicKey.getPubkey().Length + 2) / 256);
            sendData[offset + 1] = (byte)((caPublicKey.getPubkey().Length + 2) % 256);
            offset += 2;
            sendData[offset] = 0;
            sendData[offset + 1] = 1;
            offset += 2;
            Array.Copy(caPublicKey.getPubkey(), 0, sendData, offset, caPublicKey.getPubkey().Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    logger.error("command: " + command);
                    if (Util.BinToHex(I9Constant.AID).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("downloadAIDParameters dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {

                            // Success is told apart from an AID download only by this execute
                            // type, since both reply on the AID code.
                            mTerminalInfoListstener.onExecuteSuccess((int)enmExecuteType.ET_DOWNLOAD_PUBKEY);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "downloadAIDParameters error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();

        }

        /// <summary>
        /// Sends a fixed key record built here, with flag bytes 0 and 0, under the AID header.
        /// </summary>
        public void clearPublicKey()
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            // The record fields come from literals; getPubkey() below supplies the bytes that are
            // sent.
            CAPublicKey caPublicKey = new CAPublicKey();
            caPublicKey.setRID("A000000333");
            caPublicKey.setCAPKI(3);
            caPublicKey.setHashInd(1);
            caPublicKey.setArithInd(1);
            caPublicKey
                    .setModul("B0627DEE87864F9C18C13B9A1F025448BF13C58380C91F4CEBA9F9BCB214FF8414E9B59D6ABA10F941C7331768F47B2127907D857FA39AAF8CE02045DD01619D689EE731C551159BE7EB2D51A372FF56B556E5CB2FDE36E23073A44CA215D6C26CA68847B388E39520E0026E62294B557D6470440CA0AEFC9438C923AEC9B2098D6D3A1AF5E8B1DE36F4B53040109D89B77CAFAF70C26C601ABDF59EEC0FDC8A99089140CD2E817E335175B03B7AA33D");
            caPublicKey.setExponent("03");
            caPublicKey.setExpireDate("20241231");
            caPublicKey.setCheckSum("87F0CD7C0E86F38F89A66F8C47071A8B88586F26");
            reading = true;
            byte[] sendData = new byte[I9Constant.AID.Length + 2 + 1 + 1 + caPublicKey.getPubkey().Length];
            Array.Copy(I9Constant.AID, 0, sendData, 0, I9Constant.AID.Length);
            int offset = I9Constant.AID.Length;
            sendData[offset] = (byte)((caPublicKey.getPubkey().Length + 2) / 256);
            sendData[offset + 1] = (byte)((caPublicKey.getPubkey().Length + 2) % 256);
            offset += 2;
            sendData[offset] = 0;
            sendData[offset + 1] = 0;
            offset += 2;
            Array.Copy(caPublicKey.getPubkey(), 0, sendData, offset, caPublicKey.getPubkey().Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    logger.error("command: " + command);
                    if (Util.BinToHex(I9Constant.AID).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("clearPublicKey dataStr: "
                                + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {

                            mTerminalInfoListstener
                                    .onExecuteSuccess((int)enmExecuteType.ET_CLEAR_PUBKEY);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "clearPublicKey error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();

        }

        /// <summary>
        /// Packs several APDUs into one payload: a count, then for each command its length plus
        /// one, a 0x30 byte and the command bytes; the plus one counts the 0x30 byte. Example: one
        /// 5-byte command gives count 1, length 6, the byte 30 and the 5 bytes.
        /// </summary>
        public void sendApdu(int type, List<byte[]> listbytes, int timeout)
        {
            string str = "";
            foreach (byte[] bs in listbytes)
            {
                str = str + Util.toHexString(bs.Length + 1) + "30" + Util.BinToHex(bs);
            }
            // The count goes in front only after the loop, once every entry has been appended.
            str = Util.toHexString(listbytes.Count) + str;
            logger.debug("str:" + str); 
            byte[] apdudata = Util.HexToBin(str);
            // The busy check happens in the private overload, so the payload is built even when
            // the call is then refused.
            sendApdu(type, apdudata, timeout);
        }

        /// <summary>
        /// Frame: TOU_CHUAN, one timeout byte, a two-byte length, the type byte and apdudata. The
        /// length counts the type byte, so 20 bytes of apdudata give 21, sent as 00 15. The wait is
        /// the fixed 150 polls; timeout travels only inside the frame.
        /// </summary>
        private void sendApdu(int type, byte[] apdudata, int timeout)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;

            byte[] sendData = new byte[I9Constant.TOU_CHUAN.Length + 1 + 2 + 1 + apdudata.Length];
            Array.Copy(I9Constant.TOU_CHUAN, 0, sendData, 0, I9Constant.TOU_CHUAN.Length);
            int offset = I9Constant.TOU_CHUAN.Length;
            sendData[offset] = (byte)timeout;
            offset = offset + 1;
            sendData[offset] = (byte)((apdudata.Length + 1) / 256);
            sendData[offset + 1] = (byte)((apdudata.Length + 1) % 256);
            offset = offset + 2;
            sendData[offset] = (byte)type;
            offset = offset + 1;
            Array.Copy(apdudata, 0, sendData, offset, apdudata.Length);
            SendData(sendData);
            Thread th = new Thread(() =>
            {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    logger.error("command: " + command);
                    if (Util.BinToHex(I9Constant.TOU_CHUAN).ToUpper().Substring(2, 4).Equals(command)
                             && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("sendApdu dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            pos = pos + 1;
                            // Body length at indexes 4 and 5, body from index 6; a missing, zero
                            // or oversized length gives ERROR_CODE_203.
                            int tlvDataLen = HasBytes(data, pos, 2) ? (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]) : -1;
                            pos = pos + 2;
                            if (tlvDataLen < 1 || !HasBytes(data, pos, tlvDataLen))
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                                isTimeOut = false;
                                break;
                            }
                            byte[] tmpData = new byte[tlvDataLen];
                            Array.Copy(data, pos, tmpData, 0, tlvDataLen);
                            logger.error("sendApdu date: " + Util.BinToHex(tmpData));
                            List<byte[]> apduRecedata = new List<byte[]>();
                            // The body is a count followed by that many entries, each a one-byte
                            // length and its bytes. Example: body 02 02 11 22 01 33 gives count 2
                            // and the entries [11 22] and [33].
                            int countd = Util.BcdToInt(tmpData, 0, 1);
                            int num = 1;
                            bool complete = true;
                            while (countd > 0)
                            {
                                // Stops when an entry's length byte or its bytes run past the
                                // body; the partial list is then dropped and ERROR_CODE_203
                                // reported instead.
                                if (!HasBytes(tmpData, num, 1) || !HasBytes(tmpData, num + 1, 0xff & tmpData[num]))
                                {
                                    complete = false;
                                    break;
                                }
                                byte[] pdata = new byte[0xff & tmpData[num]];
                                num++;
                                Array.Copy(tmpData, num, pdata, 0, pdata.Length);
                                apduRecedata.Add(pdata);
                                num += pdata.Length;
                                countd--;
                            }
                            if (complete)
                            {
                                mTerminalInfoListstener.onSendApdu(apduRecedata);
                            }
                            else
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            }
                        }
                        else if (data[pos] == 0x86)
                        {
                            pos = pos + 1;
                            int tlvDataLen = HasBytes(data, pos, 2) ? (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]) : -1;
                            // For status 0x86 the whole reply in hex goes into the message only
                            // when its length field exceeds 2 and the body is complete; otherwise
                            // the message is empty. The code passed is 0x86 in both cases.
                            if (tlvDataLen > 2 && HasBytes(data, pos + 2, tlvDataLen))
                            {
                                mTerminalInfoListstener.onError(0x86, Util.BinToHex(data));
                            }
                            else
                            {
                                mTerminalInfoListstener.onError(0x86, "");
                            }
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "sendApdu error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        // Each handled status ends the wait, so only a missing reply reaches
                        // onTimeOut.
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Sends OPEN_NFC_IC with a timeout byte, the fixed length 00 01 and the type byte that
        /// length covers. Like startEmvProcess, its wait adds the timeout seconds to the default
        /// and keeps going after a 0x80 progress reply.
        /// </summary>
        public void powerOnAPDU(int type, int timeout)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            // Size is the header plus four bytes: timeout, two length bytes and type.
            byte[] sendData = new byte[I9Constant.OPEN_NFC_IC.Length + 1 + 2 + 1];
            Array.Copy(I9Constant.OPEN_NFC_IC, 0, sendData, 0, I9Constant.OPEN_NFC_IC.Length);
            int offset = I9Constant.OPEN_NFC_IC.Length;
            sendData[offset] = (byte)timeout;
            offset = offset + 1;
            sendData[offset] = 0x00;
            sendData[offset + 1] = 0x01;
            offset = offset + 2;
            sendData[offset] = (byte)type;
            offset = offset + 1;
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                // Example: timeout 30 gives (3000 + 30000) / 20 = 1650 polls, about 33 s.
                int time = (TIME_OUT + timeout * 1000) / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.OPEN_NFC_IC).ToUpper().Substring(2, 4).Equals(command)
                             && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("powerOnAPDU dataStr: " + dataStr);
                        int pos = 3;
                        // Bytes 02 E1 00 at indexes 4 to 6 are the power-on confirmation. This
                        // marks the channel open and ends the wait without a timeout.
                        if (data.Length > 6 && data[4] == 0x02
                                && data[5] == 0xE1 && data[6] == 0x00)
                        {
                            logger.error("powerOnAPDU powerOffAPDU");
                            // Read by powerOffAPDU's wait, which gives up without reporting a
                            // result while this flag is set.
                            apduStatus = true;
                            mTerminalInfoListstener.onExecuteSuccess((int)enmExecuteType.ET_OPEN_APDU);
                            isTimeOut = false;
                            break;
                        }
                        // 0x80 at index 3 is a progress reply: the listener is told to wait for a
                        // card, the reply is cleared and polling continues within the same bound.
                        if (data[pos] == 0x80)
                        {
                            mTerminalInfoListstener.onWaitingcard();
                            command = null;
                            data = null;
                            continue;
                        }
                        // Otherwise indexes 3 and 4 are read as a big-endian length, the card type
                        // is at index 5 and that many bytes must follow from index 6. Example: 00
                        // 05 at indexes 3 and 4 requires bytes 6 to 10 to be present.
                        int tlvDataLen = HasBytes(data, pos, 2) ? (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]) : -1;
                        pos = pos + 2;
                        if (!HasBytes(data, pos, 1) || !HasBytes(data, pos + 1, tlvDataLen))
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            isTimeOut = false;
                            break;
                        }
                        int iccardType = data[pos];
                        logger.error("powerOnAPDU cardType: " + iccardType);
                        // The listener gets the card type and the whole reply, not only the bytes
                        // after the length.
                        mTerminalInfoListstener.onPowerOnAPDU(iccardType, data);
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Clears apduStatus and sends CLOSE_NFC_IC without checking or setting reading. Its wait
        /// is not gated by reading, and at the end it clears reading, which also ends any other
        /// wait that is running.
        /// </summary>
        public void powerOffAPDU()
        {
            apduStatus = false;
            SendData(I9Constant.CLOSE_NFC_IC);
            Thread th = new Thread(() =>
            {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.CLOSE_NFC_IC).ToUpper().Substring(2, 4).Equals(command)
                             && data != null)
                    {
                        // If powerOnAPDU set apduStatus after this call started, the wait leaves
                        // with isTimeOut still true, so onTimeOut is reported instead of a result.
                        if (apduStatus)
                        {
                            break;
                        }
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("powerOffAPDU dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            // Success reports ET_OPEN_APDU, the same type powerOnAPDU reports, so
                            // listeners cannot tell the two apart by this value alone.
                            mTerminalInfoListstener.onExecuteSuccess((int)enmExecuteType.ET_OPEN_APDU);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "powerOffAPDU error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
                command = null;
                data = null;
            });
            th.IsBackground = true;
            th.Start();

        }

        /// <summary>
        /// Sends GET_ELECTRIC_QUANTITY and maps the two-byte reading in the reply to one of five
        /// levels passed to onGetBatteryPower: 100, 75, 50, 25 or 5.
        /// </summary>
        public void getBatteryPower()
        {
            int res = -1;
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            SendData(I9Constant.GET_ELECTRIC_QUANTITY);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.GET_ELECTRIC_QUANTITY).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("getElectricQuantity dataStr: " + dataStr);

                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            pos = pos + 1;
                            int tlvDataLen = HasBytes(data, pos, 2) ? (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]) : -1;
                            pos = pos + 2;
                            // At least two body bytes are required because the reading is built
                            // from the first two.
                            if (tlvDataLen < 2 || !HasBytes(data, pos, tlvDataLen))
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                                isTimeOut = false;
                                break;
                            }
                            byte[] tmpData = new byte[tlvDataLen];
                            Array.Copy(data, pos, tmpData, 0, tlvDataLen);
                            logger.error("getElectricQuantity date: " + Util.BinToHex(tmpData));
                            // Big-endian reading. Example: 0E D8 gives 14 * 256 + 216 = 3800,
                            // which falls in the 3700 to 3899 band and reports 75.
                            res = (0xFF & tmpData[0]) * 256 + (0xFF & tmpData[1]);
                            logger.error("getElectricQuantity res: " + res);
                            // Bands: 3900 and up is 100, 3700 to 3899 is 75, 3500 to 3699 is 50,
                            // 3200 to 3499 is 25, below 3200 is 5. They cover every value, so
                            // exactly one level is reported.
                            if (res >= 3900)
                            {
                                mTerminalInfoListstener.onGetBatteryPower(100);
                            }
                            else if (res < 3900 & res >= 3700)
                            {
                                mTerminalInfoListstener.onGetBatteryPower(75);
                            }
                            else if (res < 3700 & res >= 3500)
                            {
                                mTerminalInfoListstener.onGetBatteryPower(50);
                            }
                            else if (res < 3500 & res >= 3200)
                            {
                                mTerminalInfoListstener.onGetBatteryPower(25);
                            }
                            else if (res < 3200)
                            {
                                mTerminalInfoListstener.onGetBatteryPower(5);
                            }
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "getElectricQuantity error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Sends macData with a two-byte length under CALCULATE_MAC; on status 0x00 the returned
        /// bytes go to onCaculateMac as hex text. Example: 16 bytes of macData are framed with
        /// length 00 10.
        /// </summary>
        public void caculateMac(byte[] macData)
        {
            byte[] res = null;
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            byte[] sendData = new byte[I9Constant.CALCULATE_MAC.Length + 2 + macData.Length];
            Array.Copy(I9Constant.CALCULATE_MAC, 0, sendData, 0, I9Constant.CALCULATE_MAC.Length);
            int offset = I9Constant.CALCULATE_MAC.Length;
            sendData[offset] = (byte)(macData.Length / 256);
            sendData[offset + 1] = (byte)(macData.Length % 256);
            offset = offset + 2;
            Array.Copy(macData, 0, sendData, offset, macData.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.CALCULATE_MAC).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("caculateMac dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            pos = pos + 1;
                            // Result length at indexes 4 and 5, result from index 6; a missing or
                            // oversized length gives ERROR_CODE_203, while a zero length passes
                            // with an empty array.
                            int tlvDataLen = HasBytes(data, pos, 2) ? (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]) : -1;
                            pos = pos + 2;
                            if (!HasBytes(data, pos, tlvDataLen))
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                                isTimeOut = false;
                                break;
                            }
                            res = new byte[tlvDataLen];
                            Array.Copy(data, pos, res, 0, tlvDataLen);
                            logger.error("caculateMac res: "+ Util.BinToHex(res));
                            mTerminalInfoListstener.onCaculateMac(Util.BinToHex(res));
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "caculateMac error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();

        }

        /// <summary>
        /// Uses the same frame and reply layout as caculateMac under PIN_ENCRPT, but hands the
        /// result to onPINEntryResult as raw bytes and logs only lengths, not contents.
        /// </summary>
        public void PINEntry(byte[] macData)
        {
            byte[] res = null;
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            byte[] sendData = new byte[I9Constant.PIN_ENCRPT.Length + 2 + macData.Length];
            Array.Copy(I9Constant.PIN_ENCRPT, 0, sendData, 0, I9Constant.PIN_ENCRPT.Length);
            int offset = I9Constant.PIN_ENCRPT.Length;
            sendData[offset] = (byte)(macData.Length / 256);
            sendData[offset + 1] = (byte)(macData.Length % 256);
            offset = offset + 2;
            Array.Copy(macData, 0, sendData, offset, macData.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.PIN_ENCRPT).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        logger.error("PINEntry dataLen: " + data.Length);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            pos = pos + 1;
                            int tlvDataLen = HasBytes(data, pos, 2) ? (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]) : -1;
                            pos = pos + 2;
                            if (!HasBytes(data, pos, tlvDataLen))
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                                isTimeOut = false;
                                break;
                            }
                            res = new byte[tlvDataLen];
                            Array.Copy(data, pos, res, 0, tlvDataLen);
                            logger.error("PINEntry resLen: " + res.Length);
                            mTerminalInfoListstener.onPINEntryResult(res);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "PINEntry error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Sends the online result: resSrc, if given, wrapped as tag 0x8A with a one-byte length,
        /// then icData unchanged, both under one two-byte length. Either may be null; with both
        /// null the length is 00 00 and no body follows.
        /// </summary>
        public void sendOnlineProcessResult(byte[] resSrc, byte[] icData)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            byte[] resData = null;
            int resLen = 0;
            if (resSrc != null)
            {
                resData = new byte[2 + resSrc.Length];
                resLen = resData.Length;
                // Example: a 2-byte resSrc becomes 8A 02 and its two bytes, resLen 4; with 20
                // bytes of icData the total is 24, sent as 00 18. The length byte is a cast, so it
                // only holds resSrc lengths up to 255.
                resData[0] = 0x8A;
                resData[1] = (byte)resSrc.Length;
                Array.Copy(resSrc, 0, resData, 2, resSrc.Length);
            }
            int icLen = 0;
            if (icData != null)
            {
                icLen = icData.Length;
            }
            // Size is the header, two length bytes, the wrapped resSrc and icData.
            byte[] sendData = new byte[I9Constant.ONLINE_RESPONSE.Length + 2 + resLen + icLen];
            Array.Copy(I9Constant.ONLINE_RESPONSE, 0, sendData, 0, I9Constant.ONLINE_RESPONSE.Length);
            int offset = I9Constant.ONLINE_RESPONSE.Length;
            sendData[offset] = (byte)((resLen + icLen) / 256);
            sendData[offset + 1] = (byte)((resLen + icLen) % 256);
            offset = offset + 2;
            if (resData != null)
            {
                Array.Copy(resData, 0, sendData, offset, resData.Length);
            }
            offset = offset + resLen;
            if (icData != null)
            {
                Array.Copy(icData, 0, sendData, offset, icData.Length);
            }
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.ONLINE_RESPONSE).ToUpper().Substring(2, 4).Equals(command)
                             && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("sendOnlineProcessResult dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            pos = pos + 1;
                            int tlvDataLen = HasBytes(data, pos, 2) ? (data[pos] & 0xFF) * 256 + (data[pos + 1] & 0xFF) : -1;
                            logger.debug("sendOnlineProcessResult tlvDataLen: " + tlvDataLen);
                            pos = pos + 2;
                            // The body must fit in the reply, and a non-empty body must hold its
                            // two header bytes plus the count named by the second one, so the
                            // copies below stay inside the reply.
                            if (!HasBytes(data, pos, tlvDataLen)
                                    || (tlvDataLen > 0 && (!HasBytes(data, pos, 2) || !HasBytes(data, pos + 2, data[pos + 1] & 0xFF))))
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                                isTimeOut = false;
                                break;
                            }
                            int index45A = -1;
                            byte[] index5F34 = null;
                            byte[] data2 = null;
                            // An empty body still calls onlineRespose, with -1 and two nulls.
                            if (tlvDataLen > 0)
                            {
                                // Body layout: one byte, a length byte, that many bytes, then the
                                // rest. Example: length 10 with body 01 02 AA BB and six more
                                // bytes gives index45A 1, index5F34 [AA BB] and data2 of 10 - (2 +
                                // 2) = 6 bytes.
                                index45A = data[pos] & 0xFF;
                                pos++;
                                int lens = data[pos] & 0xFF;
                                pos++;
                                if (lens > 0)
                                {
                                    index5F34 = new byte[lens];
                                    Array.Copy(data, pos, index5F34, 0, lens);
                                    pos = pos + lens;
                                }

                                // If the length byte claims all of the body or more, data2Len is
                                // zero or negative and data2 stays null.
                                int data2Len = tlvDataLen - (2 + lens);
                                if (data2Len > 0)
                                {
                                    data2 = new byte[data2Len];
                                    Array.Copy(data, pos, data2, 0, data2Len);
                                    pos = pos + data2Len;
                                }
                            }
                            mTerminalInfoListstener.onlineRespose(index45A, index5F34, data2);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "sendOnlineProcessResult error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Sends GET_TIME and passes the returned bytes to onGetTerminalDateTime as hex text, the
        /// same form setTerminalDateTime takes.
        /// </summary>
        public void getTerminalDateTime()
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            SendData(I9Constant.GET_TIME);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.GET_TIME).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("getTerminalDateTime dataStr: " + dataStr);
                        int pos = 3;
                        if (data[pos] == 0x00)
                        {
                            pos = pos + 1;
                            // Length at indexes 4 and 5, value from index 6; a missing or
                            // oversized length gives ERROR_CODE_203.
                            int dateLen = HasBytes(data, pos, 2) ? (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]) : -1;
                            pos = pos + 2;
                            logger.error("getTerminalDateTime dateLen: " + dateLen);
                            if (!HasBytes(data, pos, dateLen))
                            {
                                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                                isTimeOut = false;
                                break;
                            }
                            byte[] terminalTime = new byte[dateLen];
                            Array.Copy(data, pos, terminalTime, 0, dateLen);
                            pos = pos + dateLen;
                            logger.error("getTerminalDateTime terminalTime: " + Util.BinToHex(terminalTime));
                            mTerminalInfoListstener.onGetTerminalDateTime(Util.BinToHex(terminalTime));
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "getTerminalDateTime error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();


        }

        /// <summary>
        /// Round-trip size test: success means the device reports the same length that was sent.
        /// The status sits at index 5.
        /// </summary>
        public void testMassData(byte[] srcData)
        {
            // Frames srcData with a two-byte length under MASS_DATA. Example: 1000 bytes give 03
            // E8, and a matching reply carries 03 E8 at indexes 8 and 9.
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            byte[] sendData = new byte[I9Constant.MASS_DATA.Length + 2 + srcData.Length];
            int offset = 0;
            Array.Copy(I9Constant.MASS_DATA, 0, sendData, offset, I9Constant.MASS_DATA.Length);
            offset += I9Constant.MASS_DATA.Length;
            sendData[offset] = (byte)(srcData.Length / 256);
            sendData[offset + 1] = (byte)(srcData.Length % 256);
            offset += 2;
            Array.Copy(srcData, 0, sendData, offset, srcData.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(I9Constant.MASS_DATA).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {

                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error("testMassData dataStr: " + dataStr);
                        int pos = 5;
                        if (data[pos] == 0x00)
                        {
                            // Moves three bytes past the status, so the echoed length is read from
                            // indexes 8 and 9.
                            pos = pos + 1;
                            pos = pos + 2;
                            int dataLen = (0xFF & data[pos]) * 256 + (0xFF & data[pos + 1]);
                            logger.error("testMassData dataLen: " + dataLen);
                            if (dataLen == srcData.Length)
                            {
                                // 11 is passed as a plain number rather than an enmExecuteType
                                // value.
                                mTerminalInfoListstener.onExecuteSuccess(11);
                            }
                            else
                            {
                                mTerminalInfoListstener.onError(data[pos], "testMassData rece data len error，dataLen = " + dataLen);
                            }
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "testMassData error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                command = null;
                data = null;
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Sends a key block as TLV text under UPDATE_KEK: tag 1F05 with four bytes 00, entype, 00,
        /// 00, then 1F10 with the key and 1F20 with cmac, each after a one-byte length. The reply
        /// status is at index 5 and success reports execute type 19.
        /// </summary>
        public void downlaodKEK(byte entype, byte[] keydata, byte[] cmac)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            // entype becomes hex text so it can be spliced into the TLV string before
            // Util.HexToBin turns the whole string into bytes.
            string entypeStr = Util.toHexString(entype);
            string kekData = "1F050400" + entypeStr + "00001F10"
                    + Util.toHexString(keydata.Length) + Util.BinToHex(keydata) + "1F20"
                    + Util.toHexString(cmac.Length) + Util.BinToHex(cmac);
            byte[] regstr = Util.HexToBin(kekData);
            byte[] sendData = new byte[M6PlusConstant.UPDATE_KEK.Length + 2 + regstr.Length];
            Array.Copy(M6PlusConstant.UPDATE_KEK, 0, sendData, 0, M6PlusConstant.SET_MERCHANT.Length);
            int offset = M6PlusConstant.UPDATE_KEK.Length;
            // Two-byte big-endian length of the TLV bytes, after any header.
            sendData[offset] = (byte)(regstr.Length / 256);
            sendData[offset + 1] = (byte)(regstr.Length % 256);
            offset += 2;
            Array.Copy(regstr, 0, sendData, offset, regstr.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(M6PlusConstant.UPDATE_KEK).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        string dataStr = Util.BinToHex(data);
                        logger.error(dataStr);
                        int pos = 5;
                        if (data[pos] == 0x00)
                        {
                            mTerminalInfoListstener.onExecuteSuccess(19);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "downlaodKEK error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Like downlaodKEK but under UPDATE_MKDUKPT, with tag 1F05 holding 02, entype, the index
        /// and 00; the reply status is at index 5 and success reports 20.
        /// </summary>
        public void downloadMK(byte entype, int index, byte[] key, byte[] cmac)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            string ikey = "";
            // The index is padded to two decimal digits and then read as hex, so index 7 becomes
            // byte 0x07 and index 12 becomes 0x12, which is 18.
            if (index < 10)
            {
                ikey = "0" + index;
            }
            else
            {
                ikey = index + "";
            }
            string entypeStr = Util.toHexString(entype);
            StringBuilder cmdData = new StringBuilder();
            cmdData.Append("1F05").Append("04").Append("02" + entypeStr + ikey + "00");
            cmdData.Append("1F10").Append(Util.toHexString(key.Length)).Append(Util.BinToHex(key));
            cmdData.Append("1F20").Append(Util.toHexString(cmac.Length)).Append(Util.BinToHex(cmac));
            byte[] regstr = Util.HexToBin(cmdData.ToString());
            byte[] sendData = new byte[M6PlusConstant.UPDATE_MKDUKPT.Length + 2 + regstr.Length];
            Array.Copy(M6PlusConstant.UPDATE_MKDUKPT, 0, sendData, 0, M6PlusConstant.SET_MERCHANT.Length);
            int offset = M6PlusConstant.UPDATE_MKDUKPT.Length;
            sendData[offset] = (byte)(regstr.Length / 256);
            sendData[offset + 1] = (byte)(regstr.Length % 256);
            offset += 2;
            Array.Copy(regstr, 0, sendData, offset, regstr.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(M6PlusConstant.UPDATE_MKDUKPT).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        int pos = 5;
                        if (data[pos] == 0x00)
                        {
                            mTerminalInfoListstener
                                    .onExecuteSuccess(20);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "downloadMKDUKPT error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Same as downloadMK except the first 1F05 byte is 01 and a 1F06 tag carries ksn. Success
        /// also reports 20, so the execute type does not tell the two downloads apart.
        /// </summary>
        public void downloadDUKPT(byte entype, int index, string ksn, byte[] key, byte[] cmac)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            string ikey = "";
            if (index < 10)
            {
                ikey = "0" + index;
            }
            else
            {
                ikey = index + "";
            }
            string entypeStr = Util.toHexString(entype);
            StringBuilder cmdData = new StringBuilder();
            cmdData.Append("1F05").Append("04").Append("01" + entypeStr + ikey + "00");
            cmdData.Append("1F10").Append(Util.toHexString(key.Length)).Append(Util.BinToHex(key));
            cmdData.Append("1F20").Append(Util.toHexString(cmac.Length)).Append(Util.BinToHex(cmac));
            // ksn is appended unchanged as hex text; its byte length is ksn.Length / 2, so a
            // 20-character KSN gives 10.
            cmdData.Append("1F06").Append(Util.toHexString(ksn.Length / 2)).Append(ksn);
            byte[] regstr = Util.HexToBin(cmdData.ToString());
            byte[] sendData = new byte[M6PlusConstant.UPDATE_MKDUKPT.Length + 2 + regstr.Length];
            Array.Copy(M6PlusConstant.UPDATE_MKDUKPT, 0, sendData, 0, M6PlusConstant.SET_MERCHANT.Length);
            int offset = M6PlusConstant.UPDATE_MKDUKPT.Length;
            sendData[offset] = (byte)(regstr.Length / 256);
            sendData[offset + 1] = (byte)(regstr.Length % 256);
            offset += 2;
            Array.Copy(regstr, 0, sendData, offset, regstr.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(M6PlusConstant.UPDATE_MKDUKPT).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        int pos = 5;
                        if (data[pos] == 0x00)
                        {
                            mTerminalInfoListstener
                                    .onExecuteSuccess(20);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "downloadMKDUKPT error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();

        }

        /// <summary>
        /// Like downloadMK, but under UPDATE_SK and with keytype in place of the last 1F05 byte;
        /// success reports 21.
        /// </summary>
        public void downloadSK(byte entype, int index, byte keytype, byte[] key, byte[] cmac)
        {
            if (reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = true;
            string ikey = "";
            if (index < 10)
            {
                ikey = "0" + index;
            }
            else
            {
                ikey = index + "";
            }
            string entypeStr = Util.toHexString(entype);

            StringBuilder cmdData = new StringBuilder();
            // 1F05 still declares four value bytes: 02, entype, the two-digit index and keytype.
            cmdData.Append("1F05").Append("04").Append("02" + entypeStr + ikey).Append(Util.toHexString(keytype));
            cmdData.Append("1F10").Append(Util.toHexString(key.Length)).Append(Util.BinToHex(key));
            cmdData.Append("1F20").Append(Util.toHexString(cmac.Length)).Append(Util.BinToHex(cmac));
            byte[] regstr = Util.HexToBin(cmdData.ToString());
            byte[] sendData = new byte[M6PlusConstant.UPDATE_SK.Length + 2 + regstr.Length];
            Array.Copy(M6PlusConstant.UPDATE_SK, 0, sendData, 0, M6PlusConstant.SET_MERCHANT.Length);
            int offset = M6PlusConstant.UPDATE_SK.Length;
            sendData[offset] = (byte)(regstr.Length / 256);
            sendData[offset + 1] = (byte)(regstr.Length % 256);
            offset += 2;
            Array.Copy(regstr, 0, sendData, offset, regstr.Length);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = TIME_OUT / TIME_INTERVAT;
                int i = 0;
                while (reading && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    if (Util.BinToHex(M6PlusConstant.UPDATE_SK).ToUpper().Substring(2, 4).Equals(command)
                            && data != null)
                    {
                        if (data == null)
                        {
                            mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                            break;
                        }
                        int pos = 5;
                        if (data[pos] == 0x00)
                        {
                            mTerminalInfoListstener
                                    .onExecuteSuccess(21);
                        }
                        else
                        {
                            mTerminalInfoListstener.onError(data[pos], "downloadSK error, error code: " + Util.BinToHex(new byte[] { data[pos] }));
                        }
                        isTimeOut = false;
                        command = null;
                        data = null;
                        break;
                    }
                }
                if (isTimeOut)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Receive callback that moves each incoming reply into the singleton's command and data
        /// fields, where the waiting threads pick it up. It holds no state of its own and reaches
        /// the controller only through mInstance.
        /// </summary>
        private class DataReceive : DataInterface
        {
            public void OnDataCallback(string action, string data)
            {
                // Drops the first six and last two hex characters, that is three leading bytes and
                // one trailing byte. Example: a 20-character string keeps characters 6 to 17,
                // giving six bytes.
                data = data.Substring(6, data.Length - 8);
                logger.error("OnDataCallback dataLen: " + data.Length);
                // A null action leaves command as it was, so the new data is paired with the
                // previous code.
                if (action != null)
                {
                    // Upper-cased to match the upper-case code each wait derives from its header.
                    mInstance.command = action.ToUpper();
                }
                // data is written after command; because the waits test both, a reply is taken
                // only once its payload has been stored.
                mInstance.data = Util.strToHexByte(data);
            }
        
        }
    }
}
