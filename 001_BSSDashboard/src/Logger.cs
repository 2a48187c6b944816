using System;
using System.Diagnostics;
using System.IO;

namespace BSSDashboard
{
    /// <summary>
    /// The dashboard's log: one line per entry in a log file named after the program (in the
    /// folder SENTINEL_LOG_DIR names, else CommonApplicationData\company\appName). Entries for
    /// FileAndEvent also go to the event log under the program's name when that log can be written.
    /// </summary>
    public class Logger
    {
        public enum Destination
        {
            File,
            FileAndEvent
        }

        public enum Severity
        {
            Information,
            Warning,
            Error
        }

        private readonly object _Lock = new object();
        private readonly string _AppName;
        private readonly StreamWriter _Writer;

        public Logger(string company, string appName)
        {
            _AppName = appName;
            string folder = Environment.GetEnvironmentVariable("SENTINEL_LOG_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), company, appName);
            }
            Directory.CreateDirectory(folder);
            _Writer = new StreamWriter(Path.Combine(folder, appName + ".log"), true);
        }

        public void Log(Destination destination, Severity severity, string source, string message)
        {
            Log(destination, severity, source, message, null, 0);
        }

        public void Log(Destination destination, Severity severity, string source, string message, Exception exception)
        {
            Log(destination, severity, source, message, exception, 0);
        }

        public void Log(Destination destination, Severity severity, string source, string message, Exception exception, int eventId)
        {
            string text = source + ": " + message;
            if (exception != null)
            {
                text += " " + exception;
            }
            lock (_Lock)
            {
                _Writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, severity, text);
            }
            if (destination == Destination.FileAndEvent)
            {
                try
                {
                    EventLogEntryType type = severity == Severity.Error ? EventLogEntryType.Error
                        : severity == Severity.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
                    EventLog.WriteEntry(_AppName, text, type, eventId);
                }
                catch (Exception)
                {
                    // No event log here (or no right to write it): the file holds the entry.
                }
            }
        }

        public void Flush()
        {
            lock (_Lock)
            {
                _Writer.Flush();
            }
        }
    }
}
