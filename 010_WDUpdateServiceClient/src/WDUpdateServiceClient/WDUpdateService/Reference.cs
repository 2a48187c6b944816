namespace WDUpdateServiceClient.WDUpdateService {
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateResult", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum UpdateResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoUpgradeAvailable = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContactingUpgradeServer = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DownloadingImageStarted = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DownloadingImageComplete = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DownloadingImageAborted = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UninstallingExistingComponentStarted = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UninstallingExistingComponentComplete = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UninstallingExistingComponentCompleteRequiresReboot = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UninstallingExistingComponentAborted = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatingBIOSStarted = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatingBIOSComplete = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatingBIOSSkipped = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatingBMCStarted = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatingBMCComplete = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatingBMCSkipped = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatedBIOSWaitingForReboot = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InstallingComponentStarted = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InstallingComponentComplete = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InstallingComponentAborted = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProgressInstall = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProgressUninstall = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ComponentVersionExists = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ComponentVersionRemovingPrevious = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeAvailable = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeStarted = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeInProgress = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFinished = 27,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFinishedRestartPending = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFinishedRebootRequired = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFailed = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PendingWarningMessage = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PendingMultipleVersionsAvailable = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorUpdatingBMCFailed = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorUpdatingBIOSFailed = 34,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorInvalidParameters = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorInvalidTargetDirectory = 36,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorParsingServerResponse = 37,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotDownloadImage = 38,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorImageDoesNotExist = 39,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorImageNotCorrectFormat = 40,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotGetImageUrl = 41,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotFindVersion = 42,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorManifestDoesNotExist = 43,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotReachUpgradeServer = 44,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 45,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUpdateServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemResponseReceived" +
            "")]
        void UpdateSystemResponseReceived(WDUpdateServiceClient.WDUpdateService.UpdateResult result, string resultString, string messageURL, string releaseNotesURLs, string response);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableUpdatesRes" +
            "ponseReceived")]
        void GetAvailableUpdatesResponseReceived(WDUpdateServiceClient.WDUpdateService.UpdateResult result, string resultString, string messageURL, string releaseNotesURLs, string response);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/DownloadImageResponse" +
            "Received")]
        void DownloadImageResponseReceived(WDUpdateServiceClient.WDUpdateService.UpdateResult result, string resultString, string response);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallResponse" +
            "Received")]
        void SetAutoInstallResponseReceived();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallSetting" +
            "sResponseReceived")]
        void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay);
    }
}
