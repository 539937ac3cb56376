// STAND-IN for the serial cable: not part of the SDK. A pseudo-terminal pair of this machine; the
// SDK opens its slave path as a serial port and the terminal stand-in reads and writes its master.
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TerminalStandIn
{
    /// <summary>
    /// The master side of a new pseudo-terminal; SlaveName is the path that the SDK opens.
    /// </summary>
    public class PseudoTerminal
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr ptsname(int fd);

        private readonly FileStream mMaster;
        private readonly object mWriteLock = new object();

        public string SlaveName { get; private set; }

        public PseudoTerminal()
        {
            int fd = posix_openpt(O_RDWR | O_NOCTTY);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
            {
                throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            SlaveName = Marshal.PtrToStringAnsi(ptsname(fd));
            mMaster = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 0);
        }

        /// <summary>
        /// The next byte that the SDK wrote. While no program holds the slave open the master
        /// reports an I/O error; that is waited out.
        /// </summary>
        public int readByte()
        {
            while (true)
            {
                try
                {
                    int b = mMaster.ReadByte();
                    if (b >= 0)
                    {
                        return b;
                    }
                }
                catch (IOException)
                {
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Sends bytes to the SDK; they are dropped while no program holds the slave open.
        /// </summary>
        public void write(byte[] data)
        {
            lock (mWriteLock)
            {
                try
                {
                    mMaster.Write(data, 0, data.Length);
                    mMaster.Flush();
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
