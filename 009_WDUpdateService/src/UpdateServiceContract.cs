using System;
using System.ServiceModel;

namespace WDUpdateService
{
    /// <summary>
    /// Alert email state: not needed, waiting to be sent, or already sent.
    /// </summary>
    public enum AlertEmailNotificationType
    {
        NotRequired,

        RequiredPending,

        RequiredSent
    }

    /// <summary>
    /// AlertResolutionType enumeration.
    /// </summary>
    public enum AlertResolutionType
    {
        /// <summary>
        /// Unknown is 99 so it stays apart from the stored values 0 to 2. Changing these numbers
        /// would misread values that were already saved.
        /// </summary>
        Unknown = 99,

        Unresolved = 0,

        Ignored = 1,

        Deleted = 2
    }

    /// <summary>
    /// AlertSeverityType enumeration.
    /// </summary>
    public enum AlertSeverityType
    {
        /// <summary>
        /// Unspecified.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// Error.
        /// </summary>
        Error = 1,

        /// <summary>
        /// Warning.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Info.
        /// </summary>
        Info = 3
    };

    /// <summary>
    /// A cancel moves from None to Pending to Done.
    /// </summary>
    public enum CancelStateType
    {
        None,
        Pending,
        Done
    }

    /// <summary>
    /// SessionMode.Required together with a callback contract needs a session-capable duplex
    /// binding. A plain HTTP binding will fail when the host opens.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IUpdateServiceCallback), SessionMode = SessionMode.Required, Namespace = "http://NORVENOR.ServiceModel.UpdateService")]
    public interface IUpdateService
    {
        /// <summary>
        /// This is a request/reply call, so the caller waits for the result. The one-way update
        /// calls return at once and report progress through the callback instead.
        /// </summary>
        [OperationContract(IsOneWay = false, Name = "GetAvailableComponents")]
        ComponentRelease GetAvailableComponents();

        /// <summary>
        /// The caller gets no reply and no fault back. Outcomes arrive only through
        /// IUpdateServiceCallback.
        /// </summary>
        [OperationContract(IsOneWay = true, IsTerminating = false, Name = "UpdateAllAvailableComponents")]
        void UpdateAllAvailableComponents(bool overwrite);

        [OperationContract(IsOneWay = true, Name = "UpdateSelectedComponents")]
        void UpdateSelectedComponents(ComponentRelease bundle, bool overwrite);

        [OperationContract(IsOneWay = true, Name = "UpdateFromFile")]
        void UpdateFromFile(string path, bool overwrite);

        [OperationContract(IsOneWay = true, Name = "ResumeUpdate")]
        void ResumeUpdate();

        [OperationContract(IsOneWay = false, Name = "GetLastCheckTime")]
        DateTime GetLastCheckTime();

        [OperationContract(IsOneWay = false, Name = "GetLastUpdateTime")]
        DateTime GetLastUpdateTime();

        [OperationContract(IsOneWay = false, Name = "GetProgressAppPath")]
        string GetProgressAppPath();

        /// <summary>
        /// These setters are one-way, so a bad value gives the caller no error. Read the value back
        /// with the matching getter to confirm it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetAutoInstallFlag(bool autoOn);

        [OperationContract(IsOneWay = true)]
        void SetAutoInstallHourOfDay(int val);

        [OperationContract(IsOneWay = true)]
        void SetAutoInstallDayOfWeek(int val);

        [OperationContract(IsOneWay = true)]
        void SetAutoInstallDayOfMonth(int val);

        /// <summary>
        /// The value is expected to match UpdateCheckFrequency, where Daily is 1, Weekly 2 and
        /// Monthly 3.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetAutoInstallFrequency(int val);

        [OperationContract(IsOneWay = false)]
        bool GetAutoInstallFlag();

        [OperationContract(IsOneWay = false)]
        int GetAutoInstallHourOfDay();

        [OperationContract(IsOneWay = false)]
        int GetAutoInstallDayOfWeek();

        [OperationContract(IsOneWay = false)]
        int GetAutoInstallDayOfMonth();

        [OperationContract(IsOneWay = false)]
        int GetAutoInstallFrequency();

        [OperationContract(IsOneWay = true)]
        void Cancel();

        [OperationContract(IsOneWay = false)]
        bool IsUpdateRunning();

        /// <summary>
        /// Returns a registration id. The same id must be passed to UnregisterCallback.
        /// </summary>
        [OperationContract(IsOneWay=false)]
        string RegisterCallback();

        [OperationContract(IsOneWay=true)]
        void UnregisterCallback(string regid);

    /// <summary>
    /// Update system: default server, default specified version, default overwrite.
    /// </summary>
        [OperationContract(IsOneWay=true, Name = "UpdateSystemDefault")]
        void UpdateSystem();

        /// <summary>
        /// Update system: explicit server, default specified version, default overwrite.
        /// </summary>
        [OperationContract(IsOneWay = true, Name = "UpdateSystemPath")]
        void UpdateSystem(string path);

        /// <summary>
        /// Update system: explicit test server, default specified version, explicit overwrite.
        /// </summary>
        [OperationContract(IsOneWay = true, Name = "UpdateSystemTest")]
        void UpdateSystem(string path, bool test, bool overwrite);

        /// <summary>
        /// Update system: explicit server, explicit specified version, default overwrite.
        /// </summary>
        [OperationContract(IsOneWay = true, Name = "UpdateSystemTypeVersion")]
        void UpdateSystem(string type, string version);

        /// <summary>
        /// Update system: explicit server, explicit specified version, explicit overwrite.
        /// </summary>
        [OperationContract(IsOneWay = true, Name = "UpdateSystemSpecifiedVersion")]
        void UpdateSystem(string type, string version, string newVersion);

    }

    /// <summary>
    /// This is the callback side of IUpdateService. Every operation is one-way, so a slow client
    /// cannot block the service while it sends updates.
    /// </summary>
    [ServiceContract]
    public interface IUpdateServiceCallback
    {
        [OperationContract(IsOneWay=true)]
        void UpdateSystemResponseReceived(Int32 result,
                                          string resultString,
                                          string messageURL,
                                          string releaseNotesURLs,
                                          string response);
        
        [OperationContract(IsOneWay=true)]
        void GetAvailableUpdatesResponseReceived(Int32 result,
                                          string resultString,
                                          string messageURL,
                                          string releaseNotesURLs,
                                          string response);

        /// <summary>
        /// Progress is reported at two levels: item index and count, then sub-item index and count,
        /// each with its own result code.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateProgressReceived(int itemIndex,
                                    int itemCount,
                                    UpdateResult itemResult,
                                    int subItemIndex,
                                    int subItemCount,
                                    UpdateResult subItemResult,
                                    string statusString);

        [OperationContract(IsOneWay = true)]
        void SetAutoInstallResponseReceived();
        [OperationContract(IsOneWay = true)]
        void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay);
    }

    /// <summary>
    /// None is 0, and the other members number on in order from 1. Putting a new member in the
    /// middle renumbers every value after it.
    /// </summary>
    public enum UpdateAlertType
    {
        None = 0,
        WDUpdateAvailable,
        WDUpdateDownloading,
        WDUpdateInstalling,
        WDUpdateWaitingForReboot,
        WDUpdateWaitingForRestart,
        WDUpdateNeedsAssistance,
        WDUpdateComplete,
        WDUpdateFailed,
    }

    /// <summary>
    /// Numbering starts at 1, so 0 is not a valid frequency.
    /// </summary>
    public enum UpdateCheckFrequency
    {
        Daily = 1,

        Weekly,

        Monthly
    }

    /// <summary>
    /// UpdateProgress enumeration.
    /// </summary>
    public enum UpdateProgress
    {
        /// <summary>
        /// Progress_None
        /// </summary>
        Progress_None = 0,

        /// <summary>
        /// Progress_Started
        /// </summary>
        Progress_Started = 1, // Setup started

        /// <summary>
        /// Progress_PackageExtracted
        /// </summary>
        Progress_PackageExtracted = 2, // Package Extracted

        /// <summary>
        /// Progress_UninstallSectionCompleted
        /// </summary>
        Progress_UninstallSectionCompleted = 3, // Uninstall Section Completed.

        /// <summary>
        /// Progress_BMCCheckCompleted
        /// </summary>
        Progress_BMCCheckCompleted = 4, // BMC Check done.

        /// <summary>
        /// Progress_BIOSCheckCompleted
        /// </summary>
        Progress_BIOSCheckCompleted = 5, // BIOS Check done.

        /// <summary>
        /// Progress_ManifestInProgress
        /// </summary>
        Progress_ManifestInProgress = 6, // Product install semantic in progress.

        /// <summary>
        /// Progress_ManifestCompleted
        /// </summary>
        Progress_ManifestCompleted = 7, // Product install semantic ended.

        /// <summary>
        /// Progress_PendingInstallsReady
        /// </summary>
        Progress_PendingInstallsReady = 8, // Ready to install

        /// <summary>
        /// Progress_Completed
        /// </summary>
        Progress_Completed = 9, // Setup completed

        /// <summary>
        /// Progress_Failed
        /// </summary>
        Progress_Failed = 10 // Failure
    };

    /// <summary>
    /// UpdateResult enumeration.
    /// </summary>
    public enum UpdateResult
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

    /// <summary>
    /// NoUpgradeAvailable
    /// </summary>
        NoUpgradeAvailable=1,

    /// <summary>
    /// ContactingUpgradeServer
    /// </summary>
        ContactingUpgradeServer=2,

    /// <summary>
    /// DownloadingImageStarted
    /// </summary>
        DownloadingImageStarted=3,

    /// <summary>
    /// DownloadingImageComplete
    /// </summary>
        DownloadingImageComplete=4,

    /// <summary>
    /// DownloadingImageAborted
    /// </summary>
        DownloadingImageAborted=5,

    /// <summary>
    /// UninstallingExistingComponentStarted
    /// </summary>
        UninstallingExistingComponentStarted=6,

    /// <summary>
    /// UninstallingExistingComponentComplete
    /// </summary>
        UninstallingExistingComponentComplete=7,

    /// <summary>
    /// UninstallingExistingComponentCompleteRequiresReboot
    /// </summary>
        UninstallingExistingComponentCompleteRequiresReboot=8,

    /// <summary>
    /// UninstallingExistingComponentAborted
    /// </summary>
        UninstallingExistingComponentAborted=9,

    /// <summary>
    /// UpdatingBIOSStarted
    /// </summary>
        UpdatingBIOSStarted=10,

    /// <summary>
    /// UpdatingBIOSComplete
    /// </summary>
        UpdatingBIOSComplete=11,

    /// <summary>
    /// UpdatingBIOSSkipped
    /// </summary>
        UpdatingBIOSSkipped=12,

    /// <summary>
    /// UpdatingBMCStarted
    /// </summary>
        UpdatingBMCStarted=13,

    /// <summary>
    /// UpdatingBMCComplete
    /// </summary>
        UpdatingBMCComplete=14,

    /// <summary>
    /// UpdatingBMCSkipped
    /// </summary>
        UpdatingBMCSkipped=15,

    /// <summary>
    /// UpdatedBIOSWaitingForReboot
    /// </summary>
        UpdatedBIOSWaitingForReboot=16,

    /// <summary>
    /// InstallingComponentStarted
    /// </summary>
        InstallingComponentStarted=17,

    /// <summary>
    /// InstallingComponentComplete
    /// </summary>
        InstallingComponentComplete=18,

    /// <summary>
    /// InstallingComponentAborted
    /// </summary>
        InstallingComponentAborted=19,

    /// <summary>
    /// ProgressInstall
    /// </summary>
        ProgressInstall=20,

    /// <summary>
    /// ProgressUninstall
    /// </summary>
        ProgressUninstall=21,

    /// <summary>
    /// ComponentVersionExists
    /// </summary>
        ComponentVersionExists=22,

    /// <summary>
    /// ComponentVersionRemovingPrevious
    /// </summary>
        ComponentVersionRemovingPrevious=23,

    /// <summary>
    /// UpgradeAvailable
    /// </summary>
        UpgradeAvailable=24,

    /// <summary>
    /// UpgradeStarted
    /// </summary>
        UpgradeStarted=25,

    /// <summary>
    /// UpgradeInProgress
    /// </summary>
        UpgradeInProgress=26,

    /// <summary>
    /// UpgradeFinished
    /// </summary>
        UpgradeFinished=27,

    /// <summary>
    /// UpgradeSelfRestartPending
    /// </summary>
        UpgradeSelfRestartPending=28,

    /// <summary>
    /// UpgradeFinishedRebootRequired
    /// </summary>
        UpgradeFinishedRebootRequired=29,

    /// <summary>
    /// UpgradeFailed
    /// </summary>
        UpgradeFailed=30,

    /// <summary>
    /// UpgradeSetInstalling
    /// </summary>
        UpgradeSetInstalling=31,

    /// <summary>
    /// UpgradeSetInstallingRebootPending
    /// </summary>
        UpgradeSetInstallingRebootPending=32,

    /// <summary>
    /// UpgradeSetProgress
    /// </summary>
        UpgradeSetProgress=33,

    /// <summary>
    /// UpgradeSetComplete
    /// </summary>
        UpgradeSetComplete=34,

    /// <summary>
    /// UpgradeSetCompleteRebootPending
    /// </summary>		
        UpgradeSetCompleteRebootPending=35,

    /// <summary>
    /// UpgradeSetFailed
    /// </summary>
        UpgradeSetFailed=36,

    /// <summary>
    /// PendingWarningMessage
    /// </summary>
        PendingWarningMessage=37,

    /// <summary>
    /// PendingMultipleVersionsAvailable
    /// </summary>
        PendingMultipleVersionsAvailable=38,

    /// <summary>
    /// ErrorUpdatingBMCFailed
    /// </summary>
        ErrorUpdatingBMCFailed=39,

    /// <summary>
    /// ErrorUpdatingBIOSFailed
    /// </summary>
        ErrorUpdatingBIOSFailed=40,

    /// <summary>
    /// ErrorInvalidParameters
    /// </summary>
        ErrorInvalidParameters=41,

    /// <summary>
    /// ErrorInvalidTargetDirectory
    /// </summary>
        ErrorInvalidTargetDirectory=42,

    /// <summary>
    /// ErrorParsingServerResponse
    /// </summary>
        ErrorParsingServerResponse=43,

    /// <summary>
    /// ErrorCannotDownloadImage
    /// </summary>
        ErrorCannotDownloadImage=44,

    /// <summary>
    /// ErrorImageDoesNotExist
    /// </summary>
        ErrorImageDoesNotExist=45,

    /// <summary>
    /// ErrorImageNotCorrectFormat
    /// </summary>
        ErrorImageNotCorrectFormat=46,

    /// <summary>
    /// ErrorCannotGetImageUrl
    /// </summary>
        ErrorCannotGetImageUrl=47,

    /// <summary>
    /// ErrorCannotFindVersion
    /// </summary>
        ErrorCannotFindVersion=48,

    /// <summary>
    /// ErrorManifestDoesNotExist
    /// </summary>
        ErrorManifestDoesNotExist=49,

    /// <summary>
    /// ErrorCannotReachUpgradeServer
    /// </summary>
        ErrorCannotReachUpgradeServer=50,

    /// <summary>
    /// Cancelled.
    /// </summary>
        Cancelled=51
    };
}
