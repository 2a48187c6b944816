using System;
using System.Configuration;

namespace BSSDashboard
{
    /// <summary>
    /// The program's settings: the appSettings keys of App.config (BSSDashboard.exe.config).
    /// </summary>
    public class AppConfig
    {
        private readonly Logger _Logger;

        public AppConfig(Logger logger)
        {
            _Logger = logger;
        }

        /// <summary>
        /// The key's value as a bool; a missing key, or one that is not true/false, gives the default.
        /// </summary>
        public bool GetBoolValue(string key, bool defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            bool result;
            if (value == null)
            {
                return defaultValue;
            }
            if (!Boolean.TryParse(value.Trim(), out result))
            {
                _Logger.Log(Logger.Destination.File, Logger.Severity.Warning, "AppConfig.GetBoolValue",
                    "Setting " + key + " is not true or false: " + value);
                return defaultValue;
            }
            return result;
        }
    }
}
