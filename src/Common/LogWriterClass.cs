/*
 * Appends one timestamped line per call to a single file. A static lock lets only one thread write
 * at a time. WriteLog checks EnableLog first, while the WriteErrorLog overloads go straight to
 * Write. Write formats the line and swallows any exception from the append, so a failed write does
 * not reach the caller.
 */
using System;
using System.IO;

namespace Evtetro.Common
{
    /// <summary>
    /// Appends lines to log.txt in the app's documents folder. Plain entries are written only
    /// while EnableLog is on; errors are always written.
    /// </summary>
    public static class LogWriterClass
    {
        /// <summary>
        /// Only guards threads in this process; each append opens and closes the file itself.
        /// </summary>
        private static readonly object _lock = new object();

        public static bool EnableLog { get; set; }

        public static string LogFileName
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "log.txt"); }
        }

        public static void WriteLog(string method, string text, string extra = "")
        {
            if (EnableLog)
            {
                Write("INFO", method, text, extra);
            }
        }

        public static void WriteErrorLog(string method, Exception ex, string extra = "")
        {
            // A null exception is logged with empty text instead of throwing.
            Write("ERROR", method, ex == null ? string.Empty : ex.ToString(), extra);
        }

        public static void WriteErrorLog(string method, string text, string extra = "")
        {
            Write("ERROR", method, text, extra);
        }

        private static void Write(string level, string method, string text, string extra)
        {
            // Gives a line such as "<timestamp> ERROR [Save] text extra", which ends in a space
            // when extra is empty.
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3} {4}", DateTime.Now, level, method, text, extra);
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(LogFileName, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
