/*
 * Checks Logger's console echo and its per-level log files inside a fresh temporary folder. The
 * constructor points Logger at that folder and captures console output in a StringWriter. Dispose
 * puts back the console and the saved default path, turns both switches on, and deletes the
 * folder.
 */
using bravaZo;
using System;
using System.IO;
using Xunit;

namespace BravaZo.Tests
{
    public class LoggerTests : IDisposable
    {
        private readonly Logger mLogger = Logger.greateInstance();
        private readonly string mPath = Directory.CreateTempSubdirectory("bravaZo-log").FullName;
        private readonly StringWriter mConsole = new StringWriter();
        private readonly TextWriter mOut = Console.Out;
        /// <summary>
        /// Field initializers run before the constructor body, so this keeps the path that was set
        /// before this test changed it.
        /// </summary>
        private readonly string mDefaultPath = SaveTextLog.path;

        public LoggerTests()
        {
            mLogger.setLogFilePath(mPath);
            Console.SetOut(mConsole);
        }

        public void Dispose()
        {
            Console.SetOut(mOut);
            mLogger.setLogFilePath(mDefaultPath);
            mLogger.setLog(true);
            mLogger.saveFile(true);
            Directory.Delete(mPath, true);
        }

        private string file(string name)
        {
            // Files are named bravaZo_ plus the level name plus .log. A missing file reads as
            // empty, so checks for absent output compare with "".
            string path = Path.Combine(mPath, "bravaZo_" + name + ".log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void eachLevelPrintsAndWritesItsOwnFileUntilTheLogsAreDeleted()
        {
            mLogger.debug("debug-msg");
            mLogger.info("info-msg");
            mLogger.error("error-msg");
            mLogger.exceptionLog("exception-msg");
            // The \r is removed so the check holds whether the console writes \r\n or \n.
            Assert.Equal("debug-msg\ninfo-msg\nerror-msg\nexception-msg\n", mConsole.ToString().Replace("\r", ""));
            // debug goes to the operate file, info to system, error to error, and exceptionLog to
            // exception. Each line ends with a space and the message.
            Assert.EndsWith(" debug-msg" + Environment.NewLine, file("operate"));
            Assert.EndsWith(" info-msg" + Environment.NewLine, file("system"));
            Assert.EndsWith(" error-msg" + Environment.NewLine, file("error"));
            Assert.EndsWith(" exception-msg" + Environment.NewLine, file("exception"));
            mLogger.deleteLogs();
            Assert.Empty(Directory.GetFiles(mPath));
        }

        [Fact]
        public void theSwitchesStopConsoleAndFileOutputButNotTheExceptionLog()
        {
            // setLog(false) silences only the console, so "not-printed" still reaches the operate
            // file. saveFile(false) stops file output, while exceptionLog still prints and writes
            // its file.
            mLogger.setLog(false);
            mLogger.debug("not-printed");
            mLogger.saveFile(false);
            mLogger.info("not-saved");
            mLogger.exceptionLog("always");
            mLogger.setLog(true);
            mLogger.error("printed-not-saved");
            Assert.Equal("always\nprinted-not-saved\n", mConsole.ToString().Replace("\r", ""));
            Assert.Contains("not-printed", file("operate"));
            Assert.Equal("", file("system") + file("error"));
            Assert.Contains("always", file("exception"));
        }
    }
}
