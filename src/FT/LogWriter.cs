/*
 * Appends timestamped lines to log files under the configured LogFolder, with one subfolder per
 * area and one file per name, and all writes in this process go through one shared lock.
 */
using System;
using System.Configuration;
using System.IO;

namespace FT
{
    public class LogWriter
    {
        private static readonly object objLock = new object();

        public static void WriteLog(string strFile, string strMethod, string strMessage, string strFolder)
        {
            string strLogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LogFolder"], strFolder);
            // The lock stops concurrent appends from interleaving lines or colliding on the same
            // file.
            lock (objLock)
            {
                Directory.CreateDirectory(strLogFolder);
                File.AppendAllText(Path.Combine(strLogFolder, strFile + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + strMethod + " : " + strMessage + Environment.NewLine);
            }
        }
    }
}
