/*
 * Formats an error entry and appends it to the day's UTF-8 log file, creating the folder on
 * demand. One static lock serialises writers across threads.
 */
using System;
using System.IO;
using System.Text;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 写日志：程序目录下的 Log 文件夹，每天一个文件
    /// </summary>
    public static class LoggerHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// Appends one entry; callers on several pool threads write one after another.
        /// </summary>
        public static void WriteError(string message, string errorTag, string module, ErrorLevel errorLevel, string requestContent = "", string responseContent = "")
        {
            // Reading the clock once keeps the entry's timestamp and the file's date in step, so
            // an entry written across midnight still lands in the file of its own date.
            DateTime now = DateTime.Now;
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2} {3}\r\n{4}\r\nrequest: {5}\r\nresponse: {6}\r\n\r\n",
                now, errorLevel, errorTag, module, message, requestContent, responseContent);
            lock (locker)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, now.ToString("yyyy-MM-dd") + ".log"), entry, Encoding.UTF8);
            }
        }
    }
}
