// Stand-in for the maker's shared logging library (WDSoftwareServicesLib.Log): writes each line to a log
// file (folder from SENTINEL_LOG_DIR, else the temp folder) and to stderr.
using System;
using System.Diagnostics;
using System.IO;

namespace WDSoftwareServicesLib
{
    public static class LogEventID
    {
        public const int TransInfo = 1;
    }

    public static class Log
    {
        public static class Mask
        {
            public const int WMIIndications = 2;
        }

        private static readonly object fileLock = new object();

        public static string LogFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SENTINEL_LOG_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "sentinel-logs") : dir;
            }
        }

        public static string LogFile
        {
            get { return Path.Combine(LogFolder, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log"); }
        }

        private static void Write(string level, string fmt, object[] args)
        {
            string text;
            try
            {
                text = (args == null || args.Length == 0) ? fmt : string.Format(fmt, args);
            }
            catch (FormatException)
            {
                text = fmt;
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, text);
            lock (fileLock)
            {
                Console.Error.WriteLine(line);
                try
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void Except(string fmt, params object[] args) { Write("EXCEPT", fmt, args); }
        public static void Error(string fmt, params object[] args) { Write("ERROR", fmt, args); }
        public static void Warning(string fmt, params object[] args) { Write("WARN", fmt, args); }
        public static void Info(string fmt, params object[] args) { Write("INFO", fmt, args); }
        public static void Info(int id, string fmt, params object[] args) { Write("INFO", fmt, args); }
        public static void Debug(string fmt, params object[] args) { Write("DEBUG", fmt, args); }
        public static void Debug(int id, string fmt, params object[] args) { Write("DEBUG", fmt, args); }

        public static void DumpStack()
        {
            Write("DEBUG", new StackTrace(1).ToString(), null);
        }
    }
}
