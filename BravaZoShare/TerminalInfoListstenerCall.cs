/*
 * Turns each controller callback into one line of text and a READ_STATUS, and hands both to
 * publish, which writes them to Cloud9BravaZo's local log and then to setReadMsg. Callbacks with
 * several fields build their text through join, so null fields drop out. Byte arrays appear as
 * upper-case hex through Util.BinToHex. Progress callbacks send fixed text with no data. The
 * controllers call the listener from their worker threads, so publish runs on those threads and
 * not on the thread that sent the command.
 */
using bravaZo;
using bravaZo.bean;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaZoShare
{
    /// <summary>
    /// The listener that Cloud9BravaZo hands to both controllers. Every callback is published as
    /// readable text through Cloud9BravaZo.setReadMsg: results with Status_Success, progress of a
    /// card read with Status_Wait, errors with Status_Error and their code, timeouts with
    /// Status_TimeOut and a stopped trade with Status_Cancel.
    /// </summary>
    public class TerminalInfoListstenerCall : TerminalInfoListstener
    {
        public void onGetTerminalInfo(TerminalInfo terminalInfo)
        {
            // Any field that is null is left out by join instead of appearing as an empty value.
            // The merchant number is read from MerchaantNo but labelled MerchantNo.
            publish(join(
                    "TerminalType", terminalInfo.TerminalType.ToString(), "TerminalNo", terminalInfo.TerminalNo,
                    "Tsn", terminalInfo.Tsn, "SoftVersion", terminalInfo.SoftVersion,
                    "SoftVersionDate", terminalInfo.SoftVersionDate, "KernelVer", terminalInfo.KernelVer,
                    "KernelDate", terminalInfo.KernelDate, "HardwareVer", terminalInfo.HardwareVer,
                    "FirmwareVer", terminalInfo.FirmwareVer, "BluetoothName", terminalInfo.BluetoothName,
                    "BluetoothVersion", terminalInfo.BluetoothVersion, "BluetoothMAC", terminalInfo.BluetoothMAC,
                    "MerchantNo", terminalInfo.MerchaantNo, "ProtocolType", terminalInfo.ProtocolType,
                    "CpuSn", terminalInfo.CpuSn, "CSN", terminalInfo.CSN), READ_STATUS.Status_Success);
        }

        public void onReadCard(CardInfo cardInfo)
        {
            // EMVData1 is published under the label EMVData. A card without an expiry date or EMV
            // data gives a shorter line, because join skips the null pairs.
            publish(join(
                    "CardNo", cardInfo.CardNo, "ExpiryDate", cardInfo.CardexpiryDate,
                    "CardType", cardInfo.CardType.ToString(), "EMVData", cardInfo.EMVData1), READ_STATUS.Status_Success);
        }

        public void onStopTradeSuccess()
        {
            publish("Trade stopped", READ_STATUS.Status_Cancel);
        }

        public void onWaitingcard()
        {
            publish("Waiting for card", READ_STATUS.Status_Wait);
        }

        public void onICCardInsertion()
        {
            publish("IC card inserted", READ_STATUS.Status_Wait);
        }

        public void onNFCCardDetection()
        {
            publish("NFC card detected", READ_STATUS.Status_Wait);
        }

        public void onWaitingPin()
        {
            publish("Waiting for PIN", READ_STATUS.Status_Wait);
        }

        /// <summary>
        /// The type is named when it is an enmExecuteType value, else given as its number.
        /// </summary>
        public void onExecuteSuccess(int type)
        {
            publish("ExecuteSuccess:" + (Enum.IsDefined(typeof(enmExecuteType), type) ? ((enmExecuteType)type).ToString() : type.ToString()), READ_STATUS.Status_Success);
        }

        public void onSendApdu(List<byte[]> apduList)
        {
            // Each APDU becomes one hex string, and the strings are joined with commas. An empty
            // list gives just "Apdu:".
            publish("Apdu:" + string.Join(",", apduList.Select(Util.BinToHex)), READ_STATUS.Status_Success);
        }

        public void onPowerOnAPDU(int cardType, byte[] data)
        {
            publish(join("CardType", cardType.ToString(), "PowerOnAPDU", Util.BinToHex(data)), READ_STATUS.Status_Success);
        }

        public void onGetBatteryPower(int percent)
        {
            publish("BatteryPower:" + percent, READ_STATUS.Status_Success);
        }

        public void onCaculateMac(string mac)
        {
            publish("Mac:" + mac, READ_STATUS.Status_Success);
        }

        public void onPINEntryResult(byte[] pinBlock)
        {
            publish("PinBlock:" + Util.BinToHex(pinBlock), READ_STATUS.Status_Success);
        }

        public void onlineRespose(int index45A, byte[] index5F34, byte[] data)
        {
            // Both arrays are checked for null before hex conversion, so a missing 5F34 or data
            // field is dropped by join and does not throw. OnlineResult is always present.
            publish(join("OnlineResult", index45A.ToString(), "5F34", index5F34 == null ? null : Util.BinToHex(index5F34),
                    "Data", data == null ? null : Util.BinToHex(data)), READ_STATUS.Status_Success);
        }

        public void onGetTerminalDateTime(string dateTime)
        {
            publish("TerminalDateTime:" + dateTime, READ_STATUS.Status_Success);
        }

        public void onError(int code, string msg)
        {
            publish("Error " + code + ": " + msg, READ_STATUS.Status_Error);
        }

        public void onTimeOut()
        {
            publish("TimeOut", READ_STATUS.Status_TimeOut);
        }

        private static void publish(string msg, READ_STATUS status)
        {
            // The log line and the published message carry the same text. Only the log line names
            // the status.
            Cloud9BravaZo.LocalLogger("callback " + status + ": " + msg);
            Cloud9BravaZo.setReadMsg(msg, status);
        }

        /// <summary>
        /// Joins name and value pairs as "name:value" with ", ", leaving out null values.
        /// </summary>
        private static string join(params string[] pairs)
        {
            List<string> parts = new List<string>();
            // The bound i + 1 < Length drops a trailing name that has no value. Example: ("A",
            // "1", "B", null, "C") gives "A:1", because B's value is null and C has no partner.
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (pairs[i + 1] != null)
                {
                    parts.Add(pairs[i] + ":" + pairs[i + 1]);
                }
            }
            // When every value is null, the result is an empty string.
            return string.Join(", ", parts);
        }
    }
}
