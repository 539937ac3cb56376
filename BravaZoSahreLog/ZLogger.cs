using System;
using System.IO;

namespace BravaZoSahreLog
{
    /// <summary>
    /// The wrapper's own log: one line a call, with its time and level, in Log/BravaZoShare.log
    /// beside the program.
    /// </summary>
    public class ZLogger
    {
        private static readonly ZLogger mInstance = new ZLogger();
        private readonly string mFile = Path.Combine(AppContext.BaseDirectory, "Log", "BravaZoShare.log");

        private ZLogger()
        {
        }

        public static ZLogger getInstance()
        {
            return mInstance;
        }

        public void writeLog(string msg, LogType type)
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mFile));
                File.AppendAllText(mFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + type + "] " + msg + Environment.NewLine);
            }
        }
    }
}
