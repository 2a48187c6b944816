namespace WDUpdateServiceClient.WDUpdateService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://NORVENOR.ServiceModel.UpdateService", ConfigurationName="WDUpdateService.IUpdateService", CallbackContract=typeof(IUpdateServiceCallback))]
    public interface IUpdateService {
        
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

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTypeVersion")]
        void UpdateSystemTypeVersion(string type, string version);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTypeVersion")]
        System.Threading.Tasks.Task UpdateSystemTypeVersionAsync(string type, string version);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemSpecifiedVersion")]
        void UpdateSystemSpecifiedVersion(string type, string version, string newVersion);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemSpecifiedVersion")]
        System.Threading.Tasks.Task UpdateSystemSpecifiedVersionAsync(string type, string version, string newVersion);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableUpdatesDefault")]
        void GetAvailableUpdatesDefault();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableUpdatesDefault")]
        System.Threading.Tasks.Task GetAvailableUpdatesDefaultAsync();

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableUpdatesTypeVersion")]
        void GetAvailableUpdatesTypeVersion(string type, string version);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableUpdatesTypeVersion")]
        System.Threading.Tasks.Task GetAvailableUpdatesTypeVersionAsync(string type, string version);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/DownloadImageDefault")]
        void DownloadImageDefault(string destdir);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/DownloadImageDefault")]
        System.Threading.Tasks.Task DownloadImageDefaultAsync(string destdir);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/DownloadImageTypeVersion")]
        void DownloadImageTypeVersion(string type, string version, string destdir);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/DownloadImageTypeVersion")]
        System.Threading.Tasks.Task DownloadImageTypeVersionAsync(string type, string version, string destdir);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstall")]
        void SetAutoInstall(bool autoOn, int dayOfWeek, int hourOfDay);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstall")]
        System.Threading.Tasks.Task SetAutoInstallAsync(bool autoOn, int dayOfWeek, int hourOfDay);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFlag")]
        void SetAutoInstallFlag(bool autoOn);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFlag")]
        System.Threading.Tasks.Task SetAutoInstallFlagAsync(bool autoOn);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallTime")]
        void SetAutoInstallTime(int dayOfWeek, int hourOfDay);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallTime")]
        System.Threading.Tasks.Task SetAutoInstallTimeAsync(int dayOfWeek, int hourOfDay);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallSettings")]
        void GetAutoInstallSettings();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallSettings")]
        System.Threading.Tasks.Task GetAutoInstallSettingsAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlag", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlagResponse")]
        bool GetAutoInstallFlag();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlag", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlagResponse")]
        System.Threading.Tasks.Task<bool> GetAutoInstallFlagAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDay", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayResponse")]
        int GetAutoInstallDay();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDay", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayResponse")]
        System.Threading.Tasks.Task<int> GetAutoInstallDayAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHour", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourResponse")]
        int GetAutoInstallHour();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHour", ReplyAction="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourResponse")]
        System.Threading.Tasks.Task<int> GetAutoInstallHourAsync();

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/Cancel")]
        void Cancel();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://NORVENOR.ServiceModel.UpdateService/IUpdateService/Cancel")]
        System.Threading.Tasks.Task CancelAsync();
    }
}
