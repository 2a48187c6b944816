namespace WDUpdateService {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="File", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
    public class File : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private string DirField;

        private string FileNameField;

        private long FileSizeField;

        private string IdField;

        private int IndexField;

        private string InstallArgsField;

        private string InstallFileNameField;

        private string InstallLogField;

        private string InstalledVersionField;

        private string NameField;

        private string ProductCodeField;

        private bool RebootAfterInstallField;

        private string ReleaseNotesField;

        private bool SelectedField;

        private string UninstallArgsField;

        private string UninstallFileNameField;

        private string UninstallLogField;

        private string UpgradeCodeField;

        private string Upgradecode1Field;

        private string VersionField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Dir {
            get {
                return this.DirField;
            }
            set {
                this.DirField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                this.FileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FileSize {
            get {
                return this.FileSizeField;
            }
            set {
                this.FileSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Index {
            get {
                return this.IndexField;
            }
            set {
                this.IndexField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallArgs {
            get {
                return this.InstallArgsField;
            }
            set {
                this.InstallArgsField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallFileName {
            get {
                return this.InstallFileNameField;
            }
            set {
                this.InstallFileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallLog {
            get {
                return this.InstallLogField;
            }
            set {
                this.InstallLogField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstalledVersion {
            get {
                return this.InstalledVersionField;
            }
            set {
                this.InstalledVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductCode {
            get {
                return this.ProductCodeField;
            }
            set {
                this.ProductCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool RebootAfterInstall {
            get {
                return this.RebootAfterInstallField;
            }
            set {
                this.RebootAfterInstallField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReleaseNotes {
            get {
                return this.ReleaseNotesField;
            }
            set {
                this.ReleaseNotesField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Selected {
            get {
                return this.SelectedField;
            }
            set {
                this.SelectedField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UninstallArgs {
            get {
                return this.UninstallArgsField;
            }
            set {
                this.UninstallArgsField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UninstallFileName {
            get {
                return this.UninstallFileNameField;
            }
            set {
                this.UninstallFileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UninstallLog {
            get {
                return this.UninstallLogField;
            }
            set {
                this.UninstallLogField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UpgradeCode {
            get {
                return this.UpgradeCodeField;
            }
            set {
                this.UpgradeCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(Name="Upgradecode")]
        public string Upgradecode1 {
            get {
                return this.Upgradecode1Field;
            }
            set {
                this.Upgradecode1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                this.VersionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ComponentRelease", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
    public class ComponentRelease : ComponentUpgradeGroup {
        
        private File[] FilesField;

        private string IdField;

        private int IndexField;

        private string NameField;

        private string ReleaseNotesField;

        private string VersionField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public File[] Files {
            get {
                return this.FilesField;
            }
            set {
                this.FilesField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Index {
            get {
                return this.IndexField;
            }
            set {
                this.IndexField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReleaseNotes {
            get {
                return this.ReleaseNotesField;
            }
            set {
                this.ReleaseNotesField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                this.VersionField = value;
            }
        }
    }
}
