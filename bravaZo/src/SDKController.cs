using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace bravaZo
{
    /// <summary>
    /// Serial transport of the terminal controllers. A frame is 0x02, a two-byte big-endian
    /// length, the payload and 0x03. SendData frames a payload; a reader thread cuts the received
    /// bytes into frames and hands each whole frame to DataInterface1.
    /// </summary>
    public class SDKController
    {
        protected static Logger logger = Logger.greateInstance();
        private SerialPort mSerialPort;
        private DataInterface mDataInterface;

        public DataInterface DataInterface1
        {
            get { return mDataInterface; }
            set { mDataInterface = value; }
        }

        /// <summary>
        /// Opens the port and starts its reader. Returns false, without throwing, when the port
        /// cannot be opened; a port already open is closed first.
        /// </summary>
        public bool openPort(string port, int baud)
        {
            close();
            SerialPort serialPort = new SerialPort(port, baud);
            serialPort.ReadTimeout = 500;
            try
            {
                serialPort.Open();
            }
            catch (Exception e)
            {
                logger.error("openPort " + port + " error: " + e.Message);
                return false;
            }
            mSerialPort = serialPort;
            Thread th = new Thread(() => receive(serialPort));
            th.IsBackground = true;
            th.Start();
            return true;
        }

        public void close()
        {
            if (mSerialPort != null)
            {
                mSerialPort.Close();
                mSerialPort = null;
            }
        }

        public void SendData(byte[] data)
        {
            byte[] frame = new byte[data.Length + 4];
            frame[0] = 0x02;
            frame[1] = (byte)(data.Length / 256);
            frame[2] = (byte)(data.Length % 256);
            Array.Copy(data, 0, frame, 3, data.Length);
            frame[frame.Length - 1] = 0x03;
            logger.debug("SendData: " + Util.BinToHex(frame));
            try
            {
                mSerialPort.Write(frame, 0, frame.Length);
            }
            catch (Exception e)
            {
                logger.error("SendData error: " + e.Message);
            }
        }

        /// <summary>
        /// Reads until the port closes. Bytes before a 0x02 are dropped, and a frame whose last
        /// byte is not 0x03 loses its first byte so that the search starts again after it.
        /// </summary>
        private void receive(SerialPort serialPort)
        {
            List<byte> buffer = new List<byte>();
            byte[] chunk = new byte[1024];
            while (serialPort.IsOpen)
            {
                int count;
                try
                {
                    count = serialPort.Read(chunk, 0, chunk.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    break;
                }
                buffer.AddRange(new ArraySegment<byte>(chunk, 0, count));
                while (true)
                {
                    int start = buffer.IndexOf(0x02);
                    buffer.RemoveRange(0, start < 0 ? buffer.Count : start);
                    int frameLen = buffer.Count < 3 ? -1 : buffer[1] * 256 + buffer[2] + 4;
                    if (frameLen < 0 || buffer.Count < frameLen)
                    {
                        break;
                    }
                    if (buffer[frameLen - 1] != 0x03)
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    string frame = Util.BinToHex(buffer.GetRange(0, frameLen).ToArray());
                    buffer.RemoveRange(0, frameLen);
                    logger.debug("receive: " + frame);
                    if (mDataInterface != null)
                    {
                        mDataInterface.OnDataCallback(frameLen >= 7 ? frame.Substring(8, 4) : null, frame);
                    }
                }
            }
        }
    }
}
