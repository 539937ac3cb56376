using bravaZo.bean;
using System;
using System.Threading;

namespace bravaZo
{
    /// <summary>
    /// Driver for an M6 Plus terminal, in the manner of I9Controller: a public call sends one
    /// framed command of M6PlusConstant, and a background thread polls the command and data fields
    /// that DataReceive fills until the reply with the code it sent arrives or the wait runs out.
    /// Results and errors go to the listener from that worker thread.
    /// </summary>
    public class M6PlusController : SDKController
    {
        private TerminalInfoListstener mTerminalInfoListstener;
        /// <summary>
        /// Process-wide single instance, written by DataReceive.
        /// </summary>
        public static M6PlusController mInstance = null;
        private string command;
        private byte[] data;
        private static readonly int TIME_OUT = 3000;
        private static readonly int TIME_INTERVAT = 20;
        /// <summary>
        /// Gate that lets only one command be in flight; a new request is rejected with
        /// ERROR_CODE_204 while it is set. stopTrade clears it.
        /// </summary>
        private bool reading = false;

        /// <summary>
        /// Creates the instance and attaches its receiver on the first call only; the first
        /// listener keeps receiving every callback.
        /// </summary>
        public static M6PlusController GetInstance(TerminalInfoListstener terminalInfoListstener)
        {
            if (mInstance == null)
            {
                mInstance = new M6PlusController(terminalInfoListstener);
                mInstance.DataInterface1 = new DataReceive();
            }
            return mInstance;
        }

        private M6PlusController(TerminalInfoListstener terminalInfoListstener)
        {
            this.mTerminalInfoListstener = terminalInfoListstener;
        }

        /// <summary>
        /// The reply carries TLV data after a 6-byte header, decoded as I9Controller decodes its
        /// TLV layout.
        /// </summary>
        public void getTerminalInfo()
        {
            execute(M6PlusConstant.GET_TERMINAL_INFO, M6PlusConstant.GET_TERMINAL_INFO, 0, true, reply => {
                if (reply[3] != 0x00)
                {
                    onStatusError("getTerminalInfo", reply[3]);
                    return true;
                }
                TerminalInfo terminalInfo = new TerminalInfo();
                try
                {
                    I9Controller.setTerminalInfo(terminalInfo, Util.BinToHex(reply).Substring(12));
                }
                catch (Exception)
                {
                    mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                    return true;
                }
                mTerminalInfoListstener.onGetTerminalInfo(terminalInfo);
                return true;
            });
        }

        /// <summary>
        /// Cancels the running transaction without checking the gate. It clears the gate first, so
        /// a pending card read ends without a callback of its own.
        /// </summary>
        public void stopTrade()
        {
            execute(M6PlusConstant.STOP_TRADE, M6PlusConstant.STOP_TRADE, 0, false, reply => {
                if (reply[3] == 0x00)
                {
                    mTerminalInfoListstener.onStopTradeSuccess();
                }
                else
                {
                    onStatusError("stopTrade", reply[3]);
                }
                return true;
            });
        }

        /// <summary>
        /// Starts a card read: the READ_CARD prefix, one timeout byte, a two-byte big-endian length
        /// and tradeData. Progress frames keep the wait going; the card data is decoded as
        /// I9Controller decodes it.
        /// </summary>
        public void startEmvProcess(int timeOut, byte[] tradeData)
        {
            int offset = M6PlusConstant.READ_CARD.Length;
            byte[] sendData = new byte[offset + 1 + 2 + tradeData.Length];
            Array.Copy(M6PlusConstant.READ_CARD, 0, sendData, 0, offset);
            sendData[offset] = (byte)timeOut;
            sendData[offset + 1] = (byte)(tradeData.Length / 256);
            sendData[offset + 2] = (byte)(tradeData.Length % 256);
            Array.Copy(tradeData, 0, sendData, offset + 3, tradeData.Length);
            execute(M6PlusConstant.READ_CARD, sendData, timeOut, true, reply => {
                int pos = 3;
                if (reply[pos] == 0x80)
                {
                    mTerminalInfoListstener.onWaitingcard();
                    return false;
                }
                else if (reply[pos] == 0x84)
                {
                    mTerminalInfoListstener.onICCardInsertion();
                    return false;
                }
                else if (reply[pos] == 0x88)
                {
                    mTerminalInfoListstener.onWaitingPin();
                    return false;
                }
                else if (reply[pos] == 0x8A)
                {
                    mTerminalInfoListstener.onNFCCardDetection();
                    return false;
                }
                else if (reply[pos] == 0x01)
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                else if (reply[pos] != 0x00)
                {
                    onStatusError("readCard", reply[pos]);
                }
                else
                {
                    int tlvDataLen = I9Controller.HasBytes(reply, pos + 1, 2) ? reply[pos + 1] * 256 + reply[pos + 2] : -1;
                    pos = pos + 3;
                    if (!I9Controller.HasBytes(reply, pos, tlvDataLen))
                    {
                        mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_203, "data parse error");
                        return true;
                    }
                    CardInfo cardInfo = new CardInfo();
                    I9Controller.setCardInfo(cardInfo, Util.BinToHex(reply[pos..(pos + tlvDataLen)]));
                    mTerminalInfoListstener.onReadCard(cardInfo);
                }
                return true;
            });
        }

        /// <summary>
        /// Loads one application parameter set on the AID command with operation bytes 1,1.
        /// </summary>
        public void downloadAIDParameters(AIDParameters aIDParameters)
        {
            download(1, 1, aIDParameters.getAIDDate(), enmExecuteType.ET_DOWNLOAD_AID, "downloadAIDParameters");
        }

        /// <summary>
        /// Loads an authority public key on the AID command with operation bytes 0,1.
        /// </summary>
        public void downloadPublicKey(CAPublicKey caPublicKey)
        {
            download(0, 1, caPublicKey.getPubkey(), enmExecuteType.ET_DOWNLOAD_PUBKEY, "downloadPublicKey");
        }

        /// <summary>
        /// The length field counts the two operation bytes plus the payload.
        /// </summary>
        private void download(byte kind, byte action, byte[] payload, enmExecuteType type, string name)
        {
            int offset = M6PlusConstant.AID.Length;
            byte[] sendData = new byte[offset + 2 + 2 + payload.Length];
            Array.Copy(M6PlusConstant.AID, 0, sendData, 0, offset);
            sendData[offset] = (byte)((payload.Length + 2) / 256);
            sendData[offset + 1] = (byte)((payload.Length + 2) % 256);
            sendData[offset + 2] = kind;
            sendData[offset + 3] = action;
            Array.Copy(payload, 0, sendData, offset + 4, payload.Length);
            execute(M6PlusConstant.AID, sendData, 0, true, reply => {
                if (reply[3] == 0x00)
                {
                    mTerminalInfoListstener.onExecuteSuccess((int)type);
                }
                else
                {
                    onStatusError(name, reply[3]);
                }
                return true;
            });
        }

        private void onStatusError(string name, byte status)
        {
            mTerminalInfoListstener.onError(status, name + " error, error code: " + Util.BinToHex(new byte[] { status }));
        }

        /// <summary>
        /// Sends sendData and waits, in 20 ms polls, TIME_OUT plus timeOut seconds for the reply
        /// whose code is characters 2 to 5 of cmd's hex. onReply gets each such reply and returns
        /// true when it ends the wait. A command behind the gate is rejected while another is in
        /// flight, and its wait ends silently when stopTrade clears the gate; stopTrade itself
        /// passes the gate (useGate false) and clears it.
        /// </summary>
        private void execute(byte[] cmd, byte[] sendData, int timeOut, bool useGate, Func<byte[], bool> onReply)
        {
            if (useGate && reading)
            {
                mTerminalInfoListstener.onError(ErrorCode.ERROR_CODE_204, "it is reading now, please try later");
                return;
            }
            reading = useGate;
            string code = Util.BinToHex(cmd).Substring(2, 4);
            SendData(sendData);
            Thread th = new Thread(() => {
                bool isTimeOut = true;
                int time = (TIME_OUT + timeOut * 1000) / TIME_INTERVAT;
                int i = 0;
                while ((reading || !useGate) && i < time)
                {
                    ++i;
                    Thread.Sleep(TIME_INTERVAT);
                    byte[] reply = code.Equals(command) ? data : null;
                    if (reply != null)
                    {
                        command = null;
                        data = null;
                        if (onReply(reply))
                        {
                            isTimeOut = false;
                            break;
                        }
                    }
                }
                if (isTimeOut && (reading || !useGate))
                {
                    mTerminalInfoListstener.onTimeOut();
                }
                reading = false;
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Stores each frame's code and its payload, the frame without its 3 leading bytes and
        /// its trailing byte. The payload is cleared first, so that a worker never takes an older
        /// payload for the new code.
        /// </summary>
        private class DataReceive : DataInterface
        {
            public void OnDataCallback(string action, string data)
            {
                mInstance.data = null;
                mInstance.command = action;
                mInstance.data = Util.HexToBin(data.Substring(6, data.Length - 8));
            }
        }
    }
}
