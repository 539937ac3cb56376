/*
 * Checks SDKController's framing over a pseudo-terminal. SendData must wrap a payload with start
 * byte, length and end byte. Incoming bytes must be cut into frames and handed to DataInterface1
 * as an action plus the frame hex.
 */
using bravaZo;
using System.Collections.Concurrent;
using System.Threading;
using TerminalStandIn;
using Xunit;

namespace BravaZo.Tests
{
    /// <summary>
    /// The serial transport's framing, over a pseudo-terminal.
    /// </summary>
    public class SDKControllerTests
    {
        /// <summary>
        /// Queues each frame as the action, a space, and the frame hex, so the test can wait on
        /// them in order.
        /// </summary>
        private class FrameRecorder : DataInterface
        {
            public readonly BlockingCollection<string> Frames = new BlockingCollection<string>();

            public void OnDataCallback(string action, string data)
            {
                Frames.Add(action + " " + data);
            }
        }

        [Fact]
        public void framesAreSentWrappedAndCutFromNoiseSplitReadsAndBadTrailers()
        {
            PseudoTerminal pty = new PseudoTerminal();
            SDKController controller = new SDKController();
            FrameRecorder recorder = new FrameRecorder();
            controller.DataInterface1 = recorder;
            Assert.True(controller.openPort(pty.SlaveName, 115200));

            controller.SendData(Util.HexToBin("00091B040000"));
            byte[] sent = new byte[10];
            for (int i = 0; i < sent.Length; i++)
            {
                sent[i] = (byte)pty.readByte();
            }
            // The 6-byte payload goes out as 02, the two-byte length 0006, the payload, then 03.
            Assert.Equal("02000600091B04000003", Util.BinToHex(sent));

            // Four pieces arrive. FFEE is noise. The first frame is complete. The next frame
            // declares length 3 but ends in FF instead of 03 and must be dropped. Then 0200 starts
            // a frame that the second write finishes after a 100 ms pause.
            pty.write(Util.HexToBin("FFEE" + "02000400091300" + "03" + "020003000907FF" + "0200"));
            Thread.Sleep(100);
            pty.write(Util.HexToBin("0400020600" + "03"));
            string frame;
            Assert.True(recorder.Frames.TryTake(out frame, 3000));
            // The action is payload bytes 1 and 2 as hex: payload 00091300 gives 0913, and
            // 00020600 gives 0206.
            Assert.Equal("0913 0200040009130003", frame);
            Assert.True(recorder.Frames.TryTake(out frame, 3000));
            Assert.Equal("0206 0200040002060003", frame);
            controller.close();
        }
    }
}
