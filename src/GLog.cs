/*
 * Appends each message to a log file named after the current date in the startup folder, with a
 * millisecond time in front. The lock makes writers take turns, and any failure is swallowed, so
 * logging never throws.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dorredex
{
    /// <summary>
    /// 日志：每天一个文件，放在程序目录下
    /// </summary>
    public class GLog
    {
        private static readonly object _lock = new object();

        public static void WLog(string msg)
        {
            try
            {
                string file = Path.Combine(Application.StartupPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
                lock (_lock)
                {
                    File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
