/*
 * Routes log messages through one shared Logger instance to the console and to the static
 * SaveTextLog writers. Two flags, both on by default, separately switch console echo and file
 * writing. debug, info and error each send their message to a different SaveTextLog writer.
 * exceptionLog ignores both flags.
 */
using System;

namespace bravaZo
{
    public class Logger
    {
        /// <summary>
        /// Holds the one instance that greateInstance hands out; the private constructor keeps
        /// other code from making another.
        /// </summary>
        private static Logger _Singleton;
        private bool savefile = true;
        private bool showlog = true;
        private Logger()
        {

        }

        /// <summary>
        /// Builds the instance on the first call and returns that same object afterwards, so a flag
        /// set through one caller applies to every later caller.
        /// </summary>
        public static Logger greateInstance()
        {
            if (_Singleton == null)
            {
                _Singleton = new Logger();
            }
            return _Singleton;
        }

        public void saveFile(bool boo)
        {
            savefile = boo;
        }

        /// <summary>
        /// Sets a static field on SaveTextLog rather than on this instance, so the new path applies
        /// to every file writer used below.
        /// </summary>
        public void setLogFilePath(string path)
        {
            SaveTextLog.path = path;
        }

        public void setLog(bool boo)
        {
            showlog = boo;
        }

        public void debug(string msg)
        {
            if (showlog)
            {
                printLog(msg);
            }

            if (savefile)
            {
                SaveTextLog.WriteOperateLog(msg);
            }
        }

        public void info(string msg)
        {
            if (showlog)
            {
                printLog(msg);
            }

            if (savefile)
            {
                SaveTextLog.WriteSystemLog(msg);
            }
        }

        public void error(string msg)
        {
            if (showlog)
            {
                printLog(msg);
            }

            if (savefile)
            {
                SaveTextLog.WriteErrorLog(msg);
            }
        }

        /// <summary>
        /// Unlike debug, info and error, always prints and writes the message, even after
        /// setLog(false) or saveFile(false).
        /// </summary>
        public void exceptionLog(string msg)
        {
            printLog(msg);
            SaveTextLog.WriteException(msg);
        }

        public void printLog(string msg)
        {
            Console.WriteLine(msg);
        }

        public void deleteLogs()
        {
            SaveTextLog.deleteLogs();
        }
    }
}
