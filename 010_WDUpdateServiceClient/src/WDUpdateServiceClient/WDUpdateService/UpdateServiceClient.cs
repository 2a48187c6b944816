#pragma warning disable 1591

namespace WDUpdateServiceClient.WDUpdateService {
    using System.Diagnostics;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class UpdateServiceClient : System.ServiceModel.DuplexClientBase<WDUpdateServiceClient.WDUpdateService.IUpdateService>, WDUpdateServiceClient.WDUpdateService.IUpdateService {
        
        public UpdateServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public UpdateServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public UpdateServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void UpdateSystemDefault() {
            base.Channel.UpdateSystemDefault();
        }
        
        public System.Threading.Tasks.Task UpdateSystemDefaultAsync() {
            return base.Channel.UpdateSystemDefaultAsync();
        }
        
        public void UpdateSystemPath(string path) {
            base.Channel.UpdateSystemPath(path);
        }
        
        public System.Threading.Tasks.Task UpdateSystemPathAsync(string path) {
            return base.Channel.UpdateSystemPathAsync(path);
        }
        
        public void UpdateSystemTest(string path, bool test, bool overwrite) {
            base.Channel.UpdateSystemTest(path, test, overwrite);
        }
        
        public System.Threading.Tasks.Task UpdateSystemTestAsync(string path, bool test, bool overwrite) {
            return base.Channel.UpdateSystemTestAsync(path, test, overwrite);
        }
        
        public void UpdateSystemTypeVersion(string type, string version) {
            base.Channel.UpdateSystemTypeVersion(type, version);
        }
        
        public System.Threading.Tasks.Task UpdateSystemTypeVersionAsync(string type, string version) {
            return base.Channel.UpdateSystemTypeVersionAsync(type, version);
        }
        
        public void UpdateSystemSpecifiedVersion(string type, string version, string newVersion) {
            base.Channel.UpdateSystemSpecifiedVersion(type, version, newVersion);
        }
        
        public System.Threading.Tasks.Task UpdateSystemSpecifiedVersionAsync(string type, string version, string newVersion) {
            return base.Channel.UpdateSystemSpecifiedVersionAsync(type, version, newVersion);
        }
        
        public void GetAvailableUpdatesDefault() {
            base.Channel.GetAvailableUpdatesDefault();
        }
        
        public System.Threading.Tasks.Task GetAvailableUpdatesDefaultAsync() {
            return base.Channel.GetAvailableUpdatesDefaultAsync();
        }
        
        public void GetAvailableUpdatesTypeVersion(string type, string version) {
            base.Channel.GetAvailableUpdatesTypeVersion(type, version);
        }
        
        public System.Threading.Tasks.Task GetAvailableUpdatesTypeVersionAsync(string type, string version) {
            return base.Channel.GetAvailableUpdatesTypeVersionAsync(type, version);
        }
        
        public void DownloadImageDefault(string destdir) {
            base.Channel.DownloadImageDefault(destdir);
        }
        
        public System.Threading.Tasks.Task DownloadImageDefaultAsync(string destdir) {
            return base.Channel.DownloadImageDefaultAsync(destdir);
        }
        
        public void DownloadImageTypeVersion(string type, string version, string destdir) {
            base.Channel.DownloadImageTypeVersion(type, version, destdir);
        }
        
        public System.Threading.Tasks.Task DownloadImageTypeVersionAsync(string type, string version, string destdir) {
            return base.Channel.DownloadImageTypeVersionAsync(type, version, destdir);
        }
        
        public void SetAutoInstall(bool autoOn, int dayOfWeek, int hourOfDay) {
            base.Channel.SetAutoInstall(autoOn, dayOfWeek, hourOfDay);
        }
        
        public System.Threading.Tasks.Task SetAutoInstallAsync(bool autoOn, int dayOfWeek, int hourOfDay) {
            return base.Channel.SetAutoInstallAsync(autoOn, dayOfWeek, hourOfDay);
        }
        
        public void SetAutoInstallFlag(bool autoOn) {
            base.Channel.SetAutoInstallFlag(autoOn);
        }
        
        public System.Threading.Tasks.Task SetAutoInstallFlagAsync(bool autoOn) {
            return base.Channel.SetAutoInstallFlagAsync(autoOn);
        }
        
        public void SetAutoInstallTime(int dayOfWeek, int hourOfDay) {
            base.Channel.SetAutoInstallTime(dayOfWeek, hourOfDay);
        }
        
        public System.Threading.Tasks.Task SetAutoInstallTimeAsync(int dayOfWeek, int hourOfDay) {
            return base.Channel.SetAutoInstallTimeAsync(dayOfWeek, hourOfDay);
        }
        
        public void GetAutoInstallSettings() {
            base.Channel.GetAutoInstallSettings();
        }
        
        public System.Threading.Tasks.Task GetAutoInstallSettingsAsync() {
            return base.Channel.GetAutoInstallSettingsAsync();
        }
        
        public bool GetAutoInstallFlag() {
            return base.Channel.GetAutoInstallFlag();
        }
        
        public System.Threading.Tasks.Task<bool> GetAutoInstallFlagAsync() {
            return base.Channel.GetAutoInstallFlagAsync();
        }
        
        public int GetAutoInstallDay() {
            return base.Channel.GetAutoInstallDay();
        }
        
        public System.Threading.Tasks.Task<int> GetAutoInstallDayAsync() {
            return base.Channel.GetAutoInstallDayAsync();
        }
        
        public int GetAutoInstallHour() {
            return base.Channel.GetAutoInstallHour();
        }
        
        public System.Threading.Tasks.Task<int> GetAutoInstallHourAsync() {
            return base.Channel.GetAutoInstallHourAsync();
        }
        
        public void Cancel() {
            base.Channel.Cancel();
        }
        
        public System.Threading.Tasks.Task CancelAsync() {
            return base.Channel.CancelAsync();
        }
    }
}

#pragma warning restore 1591
