namespace WDUpdateService
{
    using System.Runtime.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="File", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class File : object, IExtensibleDataObject {
        
        private ExtensionDataObject extensionDataField;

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

        public ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Dir {
            get {
                return this.DirField;
            }
            set {
                this.DirField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                this.FileNameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public long FileSize {
            get {
                return this.FileSizeField;
            }
            set {
                this.FileSizeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int Index {
            get {
                return this.IndexField;
            }
            set {
                this.IndexField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string InstallArgs {
            get {
                return this.InstallArgsField;
            }
            set {
                this.InstallArgsField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string InstallFileName {
            get {
                return this.InstallFileNameField;
            }
            set {
                this.InstallFileNameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string InstallLog {
            get {
                return this.InstallLogField;
            }
            set {
                this.InstallLogField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string InstalledVersion {
            get {
                return this.InstalledVersionField;
            }
            set {
                this.InstalledVersionField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string ProductCode {
            get {
                return this.ProductCodeField;
            }
            set {
                this.ProductCodeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool RebootAfterInstall {
            get {
                return this.RebootAfterInstallField;
            }
            set {
                this.RebootAfterInstallField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string ReleaseNotes {
            get {
                return this.ReleaseNotesField;
            }
            set {
                this.ReleaseNotesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool Selected {
            get {
                return this.SelectedField;
            }
            set {
                this.SelectedField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string UninstallArgs {
            get {
                return this.UninstallArgsField;
            }
            set {
                this.UninstallArgsField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string UninstallFileName {
            get {
                return this.UninstallFileNameField;
            }
            set {
                this.UninstallFileNameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string UninstallLog {
            get {
                return this.UninstallLogField;
            }
            set {
                this.UninstallLogField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string UpgradeCode {
            get {
                return this.UpgradeCodeField;
            }
            set {
                this.UpgradeCodeField = value;
            }
        }
        
        [DataMemberAttribute(Name="Upgradecode")]
        public string Upgradecode1 {
            get {
                return this.Upgradecode1Field;
            }
            set {
                this.Upgradecode1Field = value;
            }
        }
        
        [DataMemberAttribute()]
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
