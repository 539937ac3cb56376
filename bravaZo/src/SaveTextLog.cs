using System;
using System.IO;

namespace bravaZo
{
    /// <summary>
    /// Writes the SDK's log files, one line a message with its time: operate, system, error and
    /// exception, each in its own file under path.
    /// </summary>
    public class SaveTextLog
    {
        /// <summary>
        /// The folder of the log files; a folder "Log" beside the program when none is set.
        /// </summary>
        public static string path = Path.Combine(AppContext.BaseDirectory, "Log");

        private static readonly string[] FILE_NAMES = { "bravaZo_operate.log", "bravaZo_system.log", "bravaZo_error.log", "bravaZo_exception.log" };
        private static readonly object mLock = new object();

        public static void WriteOperateLog(string msg)
        {
            write(FILE_NAMES[0], msg);
        }

        public static void WriteSystemLog(string msg)
        {
            write(FILE_NAMES[1], msg);
        }

        public static void WriteErrorLog(string msg)
        {
            write(FILE_NAMES[2], msg);
        }

        public static void WriteException(string msg)
        {
            write(FILE_NAMES[3], msg);
        }

        /// <summary>
        /// Removes the four log files from path; the folder stays.
        /// </summary>
        public static void deleteLogs()
        {
            lock (mLock)
            {
                foreach (string name in FILE_NAMES)
                {
                    File.Delete(Path.Combine(path, name));
                }
            }
        }

        private static void write(string name, string msg)
        {
            lock (mLock)
            {
                Directory.CreateDirectory(path);
                File.AppendAllText(Path.Combine(path, name), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
        }
    }
}
