// ComponentUpgradeBase and ComponentRelease of the update service's data contract, joined from the
// generated proxy copy in 008 (src/WDUpdateService/Reference.cs), which this client copy lacked.
namespace WDUpdateService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ComponentUpgradeBase", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(WDUpdateService.ComponentRelease))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(WDUpdateService.ComponentUpgradeGroup))]
    public class ComponentUpgradeBase : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ComponentRelease", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
    public class ComponentRelease : WDUpdateService.ComponentUpgradeGroup {
        private WDUpdateService.File[] FilesField;
        
        private string IdField;
        
        private int IndexField;
        
        private string NameField;
        
        private string ReleaseNotesField;
        
        private string VersionField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WDUpdateService.File[] Files {
            get {
                return this.FilesField;
            }
            set {
                this.FilesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Index {
            get {
                return this.IndexField;
            }
            set {
                this.IndexField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReleaseNotes {
            get {
                return this.ReleaseNotesField;
            }
            set {
                this.ReleaseNotesField = value;
            }
        }
        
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
