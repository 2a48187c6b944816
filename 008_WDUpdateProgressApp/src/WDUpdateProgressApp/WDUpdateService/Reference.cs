[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IUpdateServiceCallback {
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemResponseR" +
        "eceived")]
    void UpdateSystemResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableUpdatesRes" +
        "ponseReceived")]
    void GetAvailableUpdatesResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateProgressReceived")]
    void UpdateProgressReceived(int itemIndex, int itemCount, WDUpdateService.UpdateResult itemResult, int subItemIndex, int subItemCount, WDUpdateService.UpdateResult subItemResult, string statusString);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallResponse" +
        "Received")]
    void SetAutoInstallResponseReceived();
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallSetting" +
        "sResponseReceived")]
    void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay);
}

namespace WDUpdateProgressApp.WDUpdateService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateResult", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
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
        UpgradeSelfRestartPending = 28,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFinishedRebootRequired = 29,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFailed = 30,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetInstalling = 31,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetInstallingRebootPending = 32,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetProgress = 33,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetComplete = 34,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetCompleteRebootPending = 35,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetFailed = 36,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PendingWarningMessage = 37,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PendingMultipleVersionsAvailable = 38,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorUpdatingBMCFailed = 39,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorUpdatingBIOSFailed = 40,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorInvalidParameters = 41,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorInvalidTargetDirectory = 42,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorParsingServerResponse = 43,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotDownloadImage = 44,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorImageDoesNotExist = 45,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorImageNotCorrectFormat = 46,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotGetImageUrl = 47,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotFindVersion = 48,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorManifestDoesNotExist = 49,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotReachUpgradeServer = 50,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 51,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://NORVENOR.ServiceModel.UpdateService", ConfigurationName="WDUpdateService.IUpdateService", SessionMode=System.ServiceModel.SessionMode.Required, CallbackContract=typeof(WDUpdateProgressApp.WDUpdateService.IUpdateServiceCallback))]
    public interface IUpdateService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponents", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponentsResponse")]
        WDUpdateProgressApp.WDUpdateService.ComponentRelease GetAvailableComponents();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponents", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponentsResponse")]
        System.Threading.Tasks.Task<WDUpdateProgressApp.WDUpdateService.ComponentRelease> GetAvailableComponentsAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateAllAvailableCompon" +
            "ents")]
        void UpdateAllAvailableComponents(bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateAllAvailableCompon" +
            "ents")]
        System.Threading.Tasks.Task UpdateAllAvailableComponentsAsync(bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSelectedComponen" +
            "ts")]
        void UpdateSelectedComponents(WDUpdateProgressApp.WDUpdateService.ComponentRelease bundle, bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSelectedComponen" +
            "ts")]
        System.Threading.Tasks.Task UpdateSelectedComponentsAsync(WDUpdateProgressApp.WDUpdateService.ComponentRelease bundle, bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateFromFile")]
        void UpdateFromFile(string path, bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateFromFile")]
        System.Threading.Tasks.Task UpdateFromFileAsync(string path, bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/ResumeUpdate")]
        void ResumeUpdate();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/ResumeUpdate")]
        System.Threading.Tasks.Task ResumeUpdateAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTime", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTimeResponse")]
        System.DateTime GetLastCheckTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTime", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTimeResponse")]
        System.Threading.Tasks.Task<System.DateTime> GetLastCheckTimeAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTime", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTimeResponse")]
        System.DateTime GetLastUpdateTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTime", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTimeResponse")]
        System.Threading.Tasks.Task<System.DateTime> GetLastUpdateTimeAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFlag")]
        void SetAutoInstallFlag(bool autoOn);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFlag")]
        System.Threading.Tasks.Task SetAutoInstallFlagAsync(bool autoOn);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallHourOfDay" +
            "")]
        void SetAutoInstallHourOfDay(int val);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallHourOfDay" +
            "")]
        System.Threading.Tasks.Task SetAutoInstallHourOfDayAsync(int val);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfWee" +
            "k")]
        void SetAutoInstallDayOfWeek(int val);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfWee" +
            "k")]
        System.Threading.Tasks.Task SetAutoInstallDayOfWeekAsync(int val);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfMont" +
            "h")]
        void SetAutoInstallDayOfMonth(int val);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfMont" +
            "h")]
        System.Threading.Tasks.Task SetAutoInstallDayOfMonthAsync(int val);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFrequency" +
            "")]
        void SetAutoInstallFrequency(int val);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFrequency" +
            "")]
        System.Threading.Tasks.Task SetAutoInstallFrequencyAsync(int val);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlag", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlagResponse")]
        bool GetAutoInstallFlag();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlag", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlagResponse")]
        System.Threading.Tasks.Task<bool> GetAutoInstallFlagAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDay", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDayResponse")]
        int GetAutoInstallHourOfDay();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDay", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDayResponse")]
        System.Threading.Tasks.Task<int> GetAutoInstallHourOfDayAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeek", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeekResponse")]
        int GetAutoInstallDayOfWeek();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeek", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeekResponse")]
        System.Threading.Tasks.Task<int> GetAutoInstallDayOfWeekAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonth", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonthResponse")]
        int GetAutoInstallDayOfMonth();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonth", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonthResponse")]
        System.Threading.Tasks.Task<int> GetAutoInstallDayOfMonthAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequency", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequencyResponse")]
        int GetAutoInstallFrequency();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequency", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequencyResponse")]
        System.Threading.Tasks.Task<int> GetAutoInstallFrequencyAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/Cancel")]
        void Cancel();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/Cancel")]
        System.Threading.Tasks.Task CancelAsync();

		[System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemDefault")]
		void UpdateSystemDefault();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemDefault")]
        System.Threading.Tasks.Task UpdateSystemDefaultAsync();

		[System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemPath")]
		void UpdateSystemPath(string path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemPath")]
        System.Threading.Tasks.Task UpdateSystemPathAsync(string path);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTest")]
        void UpdateSystemTest(string path, bool test, bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTest")]
        System.Threading.Tasks.Task UpdateSystemTestAsync(string path, bool test, bool overwrite);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTypeVersi" +
            "on")]
        void UpdateSystemTypeVersion(string type, string version);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTypeVersi" +
            "on")]
        System.Threading.Tasks.Task UpdateSystemTypeVersionAsync(string type, string version);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemSpecifiedV" +
            "ersion")]
        void UpdateSystemSpecifiedVersion(string type, string version, string newVersion);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemSpecifiedV" +
            "ersion")]
        System.Threading.Tasks.Task UpdateSystemSpecifiedVersionAsync(string type, string version, string newVersion);
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	public interface IUpdateServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemResponseR" +
            "eceived")]
        void UpdateSystemResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableUpdatesRes" +
            "ponseReceived")]
        void GetAvailableUpdatesResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateProgressReceived")]
        void UpdateProgressReceived(int itemIndex, int itemCount, WDUpdateService.UpdateResult itemResult, int subItemIndex, int subItemCount, WDUpdateService.UpdateResult subItemResult, string statusString);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallResponse" +
            "Received")]
        void SetAutoInstallResponseReceived();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallSetting" +
            "sResponseReceived")]
        void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay);
    }
}

namespace WDUpdateService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateResult", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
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
        UpgradeSelfRestartPending = 28,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFinishedRebootRequired = 29,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeFailed = 30,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetInstalling = 31,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetInstallingRebootPending = 32,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetProgress = 33,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetComplete = 34,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetCompleteRebootPending = 35,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeSetFailed = 36,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PendingWarningMessage = 37,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PendingMultipleVersionsAvailable = 38,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorUpdatingBMCFailed = 39,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorUpdatingBIOSFailed = 40,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorInvalidParameters = 41,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorInvalidTargetDirectory = 42,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorParsingServerResponse = 43,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotDownloadImage = 44,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorImageDoesNotExist = 45,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorImageNotCorrectFormat = 46,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotGetImageUrl = 47,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotFindVersion = 48,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorManifestDoesNotExist = 49,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorCannotReachUpgradeServer = 50,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 51,
    }
}
