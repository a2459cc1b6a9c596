/*
 * Appends an exception's message, inner exception and stack trace, framed by a timestamped header
 * and a footer, to a per-day file under Log in the working directory; the static write lock keeps
 * concurrent callers in this process from interleaving entries.
 */
using System;
using System.IO;
using System.Threading;

namespace Database
{
    public class LogHelper
    {
        public static void LogWrite(Exception ex)
        {
            if (!Directory.Exists("Log"))
            {
                Directory.CreateDirectory("Log");
            }
            DateTime now = DateTime.Now;
            // Month and day are padded to two digits, so month 3 is written 03.
            string logFileName = @"Log\DataBaseError" + 
                now.Year +
                now.Month.ToString("00") +
                now.Day.ToString("00") +
                ".log";
            string content = "\r\n----------------------" + DateTime.Now + " --------------------------\r\n"
               + ex.Message + "\r\n" + ex.InnerException + "\r\n" + ex.StackTrace + "\r\n"
               + "----------------------footer--------------------------\r\n";
            try
            {
                LogWriteLock.EnterWriteLock();
                File.AppendAllText(logFileName, content);
            }
            finally
            {
                LogWriteLock.ExitWriteLock();
            }
        }
        private static readonly ReaderWriterLockSlim LogWriteLock = new ReaderWriterLockSlim(); 
    }
}
