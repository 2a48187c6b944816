namespace WDUpdateService.Properties
{
    /// <summary>
    /// Application settings from WDUpdateService.exe.config (applicationSettings section).
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The update server asked for upgrades (copied to the registry on first use).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8790/")]
        public string UpgradeServerURL
        {
            get { return (string)this["UpgradeServerURL"]; }
        }

        /// <summary>
        /// The devtype this server's software bundle is known by on the update server.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sentinel")]
        public string SoftwareType
        {
            get { return (string)this["SoftwareType"]; }
        }
    }
}
