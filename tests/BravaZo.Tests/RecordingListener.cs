/*
 * Implements TerminalInfoListstener by queueing each callback as an object array: the name first,
 * then the arguments in their declared order. Tests take them with next in arrival order. next
 * fails after 8 seconds without a callback or on a different name. clear empties the queue before
 * each test.
 */
using bravaZo;
using bravaZo.bean;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace BravaZo.Tests
{
    /// <summary>
    /// The listener a library caller hands in: records each callback as its name and arguments.
    /// </summary>
    public class RecordingListener : TerminalInfoListstener
    {
        /// <summary>
        /// BlockingCollection lets a callback add from another thread while the test thread waits
        /// in TryTake.
        /// </summary>
        private readonly BlockingCollection<object[]> mCalls = new BlockingCollection<object[]>();

        /// <summary>
        /// The next callback, which must be the one named; then a pause that lets the worker clear
        /// its reading gate before the test sends the next command.
        /// </summary>
        public object[] next(string name)
        {
            object[] call;
            // TryTake waits at most 8000 ms. On timeout the assertion fails with the name that was
            // expected.
            Assert.True(mCalls.TryTake(out call, 8000), "no callback, expected " + name);
            Assert.Equal(name, call[0]);
            Thread.Sleep(50);
            return call;
        }

        public void clear()
        {
            object[] call;
            // TryTake without a timeout returns at once when the queue is empty, so this only
            // drains what is already queued.
            while (mCalls.TryTake(out call))
            {
            }
        }

        private void add(params object[] call)
        {
            // The array is queued as given, so index 0 is always the callback name and index 1
            // onward are its arguments.
            mCalls.Add(call);
        }

        public void onGetTerminalInfo(TerminalInfo terminalInfo) { add("onGetTerminalInfo", terminalInfo); }
        public void onStopTradeSuccess() { add("onStopTradeSuccess"); }
        public void onWaitingcard() { add("onWaitingcard"); }
        public void onICCardInsertion() { add("onICCardInsertion"); }
        public void onNFCCardDetection() { add("onNFCCardDetection"); }
        public void onWaitingPin() { add("onWaitingPin"); }
        public void onReadCard(CardInfo cardInfo) { add("onReadCard", cardInfo); }
        public void onExecuteSuccess(int type) { add("onExecuteSuccess", type); }
        public void onSendApdu(List<byte[]> apduList) { add("onSendApdu", apduList); }
        public void onPowerOnAPDU(int cardType, byte[] data) { add("onPowerOnAPDU", cardType, data); }
        public void onGetBatteryPower(int percent) { add("onGetBatteryPower", percent); }
        public void onCaculateMac(string mac) { add("onCaculateMac", mac); }
        public void onPINEntryResult(byte[] pinBlock) { add("onPINEntryResult", pinBlock); }
        public void onlineRespose(int index45A, byte[] index5F34, byte[] data) { add("onlineRespose", index45A, index5F34, data); }
        public void onGetTerminalDateTime(string dateTime) { add("onGetTerminalDateTime", dateTime); }
        public void onError(int code, string msg) { add("onError", code, msg); }
        public void onTimeOut() { add("onTimeOut"); }
    }
}
