using System;
using System.IO;

namespace QUABEVEL
{
    /// <summary>
    /// Appends dated lines to the program's log file in the temporary folder.
    /// </summary>
    public static class Class_Debug
    {
        private static readonly object LogLock = new object();

        /// <summary>
        /// Writes one line with the date, the level and the text. A failed write is ignored, so
        /// logging never stops the caller.
        /// </summary>
        internal static void WriteLog(int Level, string Text)
        {
            try
            {
                string LogFile = Path.Combine(Path.GetTempPath(), AppDomain.CurrentDomain.FriendlyName + ".log");
                lock (LogLock)
                {
                    File.AppendAllText(LogFile, string.Format("{0:yyyy/MM/dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, Level, Text, Environment.NewLine));
                }
            }
            catch { }
        }
    }
}
