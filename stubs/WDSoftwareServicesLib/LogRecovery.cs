// Stand-in for the maker's log gathering class (WDSoftwareServicesLib.LogRecovery): zips the log folder
// into <LogId>.zip in the app data folder "Logs".
using System;
using System.IO;
using System.IO.Compression;

namespace WDSoftwareServicesLib
{
    public class LogRecovery
    {
        public string SerialNum { get; private set; }
        public string ModelManufacturingString { get; private set; }
        public string NasType { get; private set; }
        public string Lang { get; private set; }
        public string LogId { get; private set; }
        private string ArchivePath { get; set; }

        public LogRecovery()
        {
            SerialNum = SystemSettings.GetSerialNumber();
            ModelManufacturingString = Registry.GetString("SystemSettings", "ModelManufacturingString", string.Empty);
            NasType = Registry.GetString("SystemSettings", "NasType", string.Empty);
            Lang = SystemSettings.GetLang();
            LogId = string.Format("{0}_{1:yyyyMMddHHmmss}", SerialNum, DateTime.Now);
        }

        public bool RetrieveLogs(bool sendToSupport)
        {
            try
            {
                ArchivePath = Path.Combine(SystemSettings.GetAppDataFolder("Logs"), LogId + ".zip");
                using (ZipArchive zip = ZipFile.Open(ArchivePath, ZipArchiveMode.Create))
                {
                    if (Directory.Exists(Log.LogFolder))
                    {
                        foreach (string file in Directory.GetFiles(Log.LogFolder))
                        {
                            using (Stream src = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (Stream dst = zip.CreateEntry(Path.GetFileName(file)).Open())
                            {
                                src.CopyTo(dst);
                            }
                        }
                    }
                }
                Log.Info("Logs gathered into {0}", ArchivePath);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("RetrieveLogs failed: {0}", e.Message);
                return false;
            }
        }
    }
}
