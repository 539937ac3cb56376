using bravaZo.bean;
using System.Collections.Generic;

namespace bravaZo
{
    /// <summary>
    /// Results of the controllers' commands. Every method is called from a worker thread, never
    /// from the thread that sent the command.
    /// </summary>
    public interface TerminalInfoListstener
    {
        void onGetTerminalInfo(TerminalInfo terminalInfo);

        void onStopTradeSuccess();

        /// <summary>
        /// Progress of a card read: the terminal waits for a card, a chip card was inserted, a
        /// contactless card was seen, or the terminal waits for the PIN.
        /// </summary>
        void onWaitingcard();

        void onICCardInsertion();

        void onNFCCardDetection();

        void onWaitingPin();

        void onReadCard(CardInfo cardInfo);

        /// <summary>
        /// type is an enmExecuteType value, or the number a key or mass-data command reports.
        /// </summary>
        void onExecuteSuccess(int type);

        void onSendApdu(List<byte[]> apduList);

        void onPowerOnAPDU(int cardType, byte[] data);

        void onGetBatteryPower(int percent);

        void onCaculateMac(string mac);

        void onPINEntryResult(byte[] pinBlock);

        void onlineRespose(int index45A, byte[] index5F34, byte[] data);

        void onGetTerminalDateTime(string dateTime);

        void onError(int code, string msg);

        void onTimeOut();
    }
}
