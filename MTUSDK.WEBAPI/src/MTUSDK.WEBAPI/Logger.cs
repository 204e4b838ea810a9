/*
 * Writes timestamped messages to NLog. When file logging is enabled and LogPath is set, it also
 * appends each message to a daily file under that path.
 */
using System;
using System.Configuration;
using System.IO;

namespace MTUSDK.WEBAPI
{
    public class Logger
    {
        public static bool EnableLogToFile = false;
        static NLog.Logger m_Logger =
          NLog.LogManager.GetCurrentClassLogger();

        public static void Log(string info)
        {
            var dt = System.DateTime.Now;
            // The prefix is the local time followed by its milliseconds, for example a time stamp
            // then " 42 ms  : ".
            info = dt.ToString() + string.Format(" {0} ms  : ", dt.Millisecond) + info;
            try
            {
                
                m_Logger.Info(info);

                if ( EnableLogToFile)
                {
                    var path = ConfigurationManager.AppSettings["LogPath"];
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        // One file per day, named like 20240131.log, inside the LogPath folder.
                        var filename = (string.IsNullOrWhiteSpace(path) ? System.DateTime.Now.ToString("yyyyMMdd") + ".log" : Path.Combine(path, System.DateTime.Now.ToString("yyyyMMdd") + ".log"));
                        // The lock serializes appends from concurrent requests inside this
                        // process.
                        lock (m_Logger)
                        {
                            File.AppendAllText(filename, info + "\n");
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
