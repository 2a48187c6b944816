using System;
using System.Runtime.Serialization;

namespace WDUpdateService
{
    /// <summary>
    /// One entry of a release manifest. In a bundle manifest it names a component (Id, Version,
    /// InstalledVersion); in a component manifest it names a file of the package and how it is
    /// installed. Read from the manifests by XmlSerializer and sent to clients as a data contract.
    /// </summary>
    [DataContract(Name = "File", Namespace = "http://schemas.datacontract.org/2004/07/WDUpdateService")]
    public class File
    {
        [DataMember]
        public string Dir { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// %file% stands for the full path of FileName in the extracted package.
        /// </summary>
        [DataMember]
        public string InstallArgs { get; set; }

        [DataMember]
        public string InstallFileName { get; set; }

        [DataMember]
        public string InstallLog { get; set; }

        [DataMember]
        public string InstalledVersion { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public bool RebootAfterInstall { get; set; }

        [DataMember]
        public string ReleaseNotes { get; set; }

        [DataMember]
        public bool Selected { get; set; }

        [DataMember]
        public string UninstallArgs { get; set; }

        [DataMember]
        public string UninstallFileName { get; set; }

        [DataMember]
        public string UninstallLog { get; set; }

        [DataMember]
        public string UpgradeCode { get; set; }

        /// <summary>
        /// Older manifests spell the element Upgradecode.
        /// </summary>
        [DataMember]
        public string Upgradecode { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
