[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class UpdateServiceClient : System.ServiceModel.DuplexClientBase<IUpdateService>, IUpdateService {
    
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

    public WDUpdateService.ComponentRelease GetAvailableComponents() {
        return base.Channel.GetAvailableComponents();
    }
    
    public System.Threading.Tasks.Task<WDUpdateService.ComponentRelease> GetAvailableComponentsAsync() {
        return base.Channel.GetAvailableComponentsAsync();
    }
    
    public void UpdateAllAvailableComponents(bool overwrite) {
        base.Channel.UpdateAllAvailableComponents(overwrite);
    }
    
    public System.Threading.Tasks.Task UpdateAllAvailableComponentsAsync(bool overwrite) {
        return base.Channel.UpdateAllAvailableComponentsAsync(overwrite);
    }
    
    public void UpdateSelectedComponents(WDUpdateService.ComponentRelease bundle, bool overwrite) {
        base.Channel.UpdateSelectedComponents(bundle, overwrite);
    }
    
    public System.Threading.Tasks.Task UpdateSelectedComponentsAsync(WDUpdateService.ComponentRelease bundle, bool overwrite) {
        return base.Channel.UpdateSelectedComponentsAsync(bundle, overwrite);
    }
    
    public void UpdateFromFile(string path, bool overwrite) {
        base.Channel.UpdateFromFile(path, overwrite);
    }
    
    public System.Threading.Tasks.Task UpdateFromFileAsync(string path, bool overwrite) {
        return base.Channel.UpdateFromFileAsync(path, overwrite);
    }
    
    public void ResumeUpdate() {
        base.Channel.ResumeUpdate();
    }
    
    public System.Threading.Tasks.Task ResumeUpdateAsync() {
        return base.Channel.ResumeUpdateAsync();
    }
    
    public System.DateTime GetLastCheckTime() {
        return base.Channel.GetLastCheckTime();
    }
    
    public System.Threading.Tasks.Task<System.DateTime> GetLastCheckTimeAsync() {
        return base.Channel.GetLastCheckTimeAsync();
    }
    
    public System.DateTime GetLastUpdateTime() {
        return base.Channel.GetLastUpdateTime();
    }
    
    public System.Threading.Tasks.Task<System.DateTime> GetLastUpdateTimeAsync() {
        return base.Channel.GetLastUpdateTimeAsync();
    }
    
    public string GetProgressAppPath() {
        return base.Channel.GetProgressAppPath();
    }
    
    public System.Threading.Tasks.Task<string> GetProgressAppPathAsync() {
        return base.Channel.GetProgressAppPathAsync();
    }
    
    public void SetAutoInstallFlag(bool autoOn) {
        base.Channel.SetAutoInstallFlag(autoOn);
    }
    
    public System.Threading.Tasks.Task SetAutoInstallFlagAsync(bool autoOn) {
        return base.Channel.SetAutoInstallFlagAsync(autoOn);
    }
    
    public void SetAutoInstallHourOfDay(int val) {
        base.Channel.SetAutoInstallHourOfDay(val);
    }
    
    public System.Threading.Tasks.Task SetAutoInstallHourOfDayAsync(int val) {
        return base.Channel.SetAutoInstallHourOfDayAsync(val);
    }
    
    public void SetAutoInstallDayOfWeek(int val) {
        base.Channel.SetAutoInstallDayOfWeek(val);
    }
    
    public System.Threading.Tasks.Task SetAutoInstallDayOfWeekAsync(int val) {
        return base.Channel.SetAutoInstallDayOfWeekAsync(val);
    }
    
    public void SetAutoInstallDayOfMonth(int val) {
        base.Channel.SetAutoInstallDayOfMonth(val);
    }
    
    public System.Threading.Tasks.Task SetAutoInstallDayOfMonthAsync(int val) {
        return base.Channel.SetAutoInstallDayOfMonthAsync(val);
    }
    
    public void SetAutoInstallFrequency(int val) {
        base.Channel.SetAutoInstallFrequency(val);
    }
    
    public System.Threading.Tasks.Task SetAutoInstallFrequencyAsync(int val) {
        return base.Channel.SetAutoInstallFrequencyAsync(val);
    }
    
    public bool GetAutoInstallFlag() {
        return base.Channel.GetAutoInstallFlag();
    }
    
    public System.Threading.Tasks.Task<bool> GetAutoInstallFlagAsync() {
        return base.Channel.GetAutoInstallFlagAsync();
    }
    
    public int GetAutoInstallHourOfDay() {
        return base.Channel.GetAutoInstallHourOfDay();
    }
    
    public System.Threading.Tasks.Task<int> GetAutoInstallHourOfDayAsync() {
        return base.Channel.GetAutoInstallHourOfDayAsync();
    }
    
    public int GetAutoInstallDayOfWeek() {
        return base.Channel.GetAutoInstallDayOfWeek();
    }
    
    public System.Threading.Tasks.Task<int> GetAutoInstallDayOfWeekAsync() {
        return base.Channel.GetAutoInstallDayOfWeekAsync();
    }
    
    public int GetAutoInstallDayOfMonth() {
        return base.Channel.GetAutoInstallDayOfMonth();
    }
    
    public System.Threading.Tasks.Task<int> GetAutoInstallDayOfMonthAsync() {
        return base.Channel.GetAutoInstallDayOfMonthAsync();
    }
    
    public int GetAutoInstallFrequency() {
        return base.Channel.GetAutoInstallFrequency();
    }
    
    public System.Threading.Tasks.Task<int> GetAutoInstallFrequencyAsync() {
        return base.Channel.GetAutoInstallFrequencyAsync();
    }
    
    public void Cancel() {
        base.Channel.Cancel();
    }
    
    public System.Threading.Tasks.Task CancelAsync() {
        return base.Channel.CancelAsync();
    }
    
    public bool IsUpdateRunning() {
        return base.Channel.IsUpdateRunning();
    }
    
    public System.Threading.Tasks.Task<bool> IsUpdateRunningAsync() {
        return base.Channel.IsUpdateRunningAsync();
    }
    
    public string RegisterCallback() {
        return base.Channel.RegisterCallback();
    }
    
    public System.Threading.Tasks.Task<string> RegisterCallbackAsync() {
        return base.Channel.RegisterCallbackAsync();
    }
    
    public void UnregisterCallback(string regid) {
        base.Channel.UnregisterCallback(regid);
    }
    
    public System.Threading.Tasks.Task UnregisterCallbackAsync(string regid) {
        return base.Channel.UnregisterCallbackAsync(regid);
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
}
