using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WDSoftwareServicesLib;

namespace WDUpdateService
{
    /// <summary>
    /// A release manifest: a bundle (the components that make up a software version) or a component
    /// package (the files it installs). The manifest file's root is &lt;Release&gt;.
    /// </summary>
    [DataContract(Name = "ComponentRelease", Namespace = "http://schemas.datacontract.org/2004/07/WDUpdateService")]
    [XmlRoot("Release")]
    public class ComponentRelease : ComponentUpgradeGroup
    {
        [DataMember]
        [XmlArray("Files")]
        [XmlArrayItem("File")]
        public List<File> Files { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ReleaseNotes { get; set; }

        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// The manifest file this release was read from or saved to.
        /// </summary>
        public string FullPath { get; set; }

        public ComponentRelease()
        {
            Files = new List<File>();
        }

        public static ComponentRelease MakeFromFile(string path)
        {
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    ComponentRelease release = (ComponentRelease)new XmlSerializer(typeof(ComponentRelease)).Deserialize(reader);
                    release.FullPath = path;
                    if (release.Files == null)
                    {
                        release.Files = new List<File>();
                    }
                    return release;
                }
            }
            catch (Exception ex)
            {
                Log.Except("ComponentRelease.MakeFromFile {0}: {1}", path, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Writes the manifest back to FullPath; a release that came from a client has none and is
        /// written as Release.xml in its folder.
        /// </summary>
        public void SaveToFile()
        {
            try
            {
                if (string.IsNullOrEmpty(FullPath))
                {
                    FullPath = Path.Combine(GetFolder(), "Release.xml");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                using (StreamWriter writer = new StreamWriter(FullPath))
                {
                    new XmlSerializer(typeof(ComponentRelease)).Serialize(writer, this, ns);
                }
            }
            catch (Exception ex)
            {
                Log.Except("ComponentRelease.SaveToFile {0}: {1}", FullPath, ex.Message);
            }
        }

        /// <summary>
        /// The folder of the manifest, or for a release without one the bundles folder of its version.
        /// </summary>
        public string GetFolder()
        {
            if (!string.IsNullOrEmpty(FullPath))
            {
                return Path.GetDirectoryName(FullPath);
            }
            return Path.Combine(SystemSettings.GetAppDataFolder("Bundles"), Version ?? string.Empty);
        }

        /// <summary>
        /// The upgrade code of the first file that has one, or an empty string.
        /// </summary>
        public string GetUpgradeCode()
        {
            foreach (File file in Files)
            {
                if (!string.IsNullOrEmpty(file.UpgradeCode))
                {
                    return file.UpgradeCode;
                }
                if (!string.IsNullOrEmpty(file.Upgradecode))
                {
                    return file.Upgradecode;
                }
            }
            return string.Empty;
        }
    }
}
