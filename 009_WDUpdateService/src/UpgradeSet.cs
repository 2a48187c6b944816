using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using WDSoftwareServicesLib;

namespace WDUpdateService
{
    /// <summary>
    /// One component package of an upgrade set and how far its installation got.
    /// </summary>
    public class UpgradeSetItem
    {
        public ComponentRelease Release { get; set; }
        public int Index { get; set; }
        public UpdateResult Result { get; set; }
        public string ResultString { get; set; }
        public bool Complete { get; set; }
        public bool UninstallComplete { get; set; }
        public bool UninstallRequiresReboot { get; set; }
        public bool RequiresReboot { get; set; }
        public bool IsUpdatingSelf { get; set; }
        public bool StartedSelfUpdate { get; set; }
        public UpdateProgress Progress { get; set; }
        public int ProgressIndex { get; set; }
        public int ProgressCount { get; set; }
        public int CompletedItemKey { get; set; }
        public DateTime TimeStart { get; set; }
        public DateTime TimeEnd { get; set; }

        public string GetName()
        {
            return Release == null ? string.Empty : Release.Name;
        }

        /// <summary>
        /// Full path of the package's first .msi file, or null.
        /// </summary>
        public string GetMsiFileName()
        {
            if (Release != null)
            {
                foreach (File file in Release.Files)
                {
                    if (!string.IsNullOrEmpty(file.FileName) && file.FileName.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                    {
                        return Path.Combine(Release.GetFolder(), file.FileName);
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The packages of one update run and its state. Kept as UpgradeSet.xml in its own folder under
    /// the Updates data folder (the downloaded and extracted packages sit beside it), so a run
    /// interrupted by a restart can be resumed.
    /// </summary>
    [XmlRoot("UpgradeSet")]
    public class UpgradeSet
    {
        const string SetFileName = "UpgradeSet.xml";

        public string Version { get; set; }
        public UpdateResult Result { get; set; }
        public string ResultString { get; set; }
        public bool Complete { get; set; }
        public bool Overwrite { get; set; }
        public bool Auto { get; set; }
        public bool RequiresReboot { get; set; }
        public bool UninstallRequiresReboot { get; set; }
        public bool SystemHasRebooted { get; set; }
        public bool IsUpdatingSelf { get; set; }
        public int ProgressIndex { get; set; }
        public int ProgressCount { get; set; }
        public int CurrentItemKey { get; set; }
        public DateTime TimeStart { get; set; }
        public DateTime TimeEnd { get; set; }
        /// <summary>
        /// The copy of the new Identity.xml in the set folder, once a package brought one.
        /// </summary>
        public string IdentityPath { get; set; }
        public string UpdateBatchFilename { get; set; }
        public List<string> UpdateBatchCommands { get; set; }
        public List<UpgradeSetItem> Items { get; set; }

        /// <summary>
        /// The set's file; empty for a set that only carries a result.
        /// </summary>
        public string FullPath { get; set; }

        public UpgradeSet()
        {
            UpdateBatchCommands = new List<string>();
            Items = new List<UpgradeSetItem>();
            UpdateBatchFilename = string.Empty;
        }

        /// <summary>
        /// A set for packages given by path, named by its start time.
        /// </summary>
        public UpgradeSet(DateTime time) : this()
        {
            MakeFolder(time.ToString("yyyyMMdd-HHmmss"));
        }

        /// <summary>
        /// A set for the components of a bundle version.
        /// </summary>
        public UpgradeSet(string version) : this()
        {
            Version = version;
            MakeFolder(string.IsNullOrEmpty(version) ? DateTime.Now.ToString("yyyyMMdd-HHmmss") : version);
        }

        private void MakeFolder(string name)
        {
            string folder = Path.Combine(SystemSettings.GetAppDataFolder("Updates"), name);
            Directory.CreateDirectory(folder);
            FullPath = Path.Combine(folder, SetFileName);
        }

        public string GetFullPath()
        {
            return FullPath;
        }

        public string GetFolder()
        {
            return string.IsNullOrEmpty(FullPath) ? string.Empty : Path.GetDirectoryName(FullPath);
        }

        public static UpgradeSet MakeFromFile(string path)
        {
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    UpgradeSet set = (UpgradeSet)new XmlSerializer(typeof(UpgradeSet)).Deserialize(reader);
                    set.FullPath = path;
                    return set;
                }
            }
            catch (Exception ex)
            {
                Log.Except("UpgradeSet.MakeFromFile {0}: {1}", path, ex.Message);
            }
            return null;
        }

        public void SaveToFile()
        {
            if (string.IsNullOrEmpty(FullPath))
            {
                return;
            }
            try
            {
                using (StreamWriter writer = new StreamWriter(FullPath))
                {
                    new XmlSerializer(typeof(UpgradeSet)).Serialize(writer, this);
                }
            }
            catch (Exception ex)
            {
                Log.Except("UpgradeSet.SaveToFile {0}: {1}", FullPath, ex.Message);
            }
        }

        /// <summary>
        /// Copies Identity.xml from folder into the set folder, when folder holds one.
        /// </summary>
        public void CopyIdentityXML(string folder)
        {
            try
            {
                string src = Path.Combine(folder, SystemProperties.IDENTITY_FILE_NAME);
                if (System.IO.File.Exists(src))
                {
                    IdentityPath = Path.Combine(GetFolder(), SystemProperties.IDENTITY_FILE_NAME);
                    ComponentUpgradeBase.CopyFile(src, IdentityPath, true);
                    SaveToFile();
                }
            }
            catch (SystemException ex)
            {
                Log.Except("CopyIdentityXML {0}: {1}", folder, ex.Message);
            }
        }

        public void DeleteFolder()
        {
            try
            {
                string folder = GetFolder();
                // The current directory may lie inside the folder (packages are extracted there).
                Directory.SetCurrentDirectory(Path.GetTempPath());
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (SystemException ex)
            {
                Log.Except("UpgradeSet.DeleteFolder: {0}", ex.Message);
            }
        }
    }
}
