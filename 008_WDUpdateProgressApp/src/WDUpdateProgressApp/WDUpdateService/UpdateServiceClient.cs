namespace WDUpdateProgressApp.WDUpdateService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateServiceClient : System.ServiceModel.DuplexClientBase<WDUpdateProgressApp.WDUpdateService.IUpdateService>, WDUpdateProgressApp.WDUpdateService.IUpdateService {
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

        /// <summary>
        /// GetAvailableComponents 当前活动的可用更新包内容。
        /// </summary>
        public WDUpdateProgressApp.WDUpdateService.ComponentRelease GetAvailableComponents() {
            return base.Channel.GetAvailableComponents();
        }

        /// <summary>
        /// GetAvailableComponents 当前活动的可用更新包内容。
        /// </summary>
        public System.Threading.Tasks.Task<WDUpdateProgressApp.WDUpdateService.ComponentRelease> GetAvailableComponentsAsync() {
            return base.Channel.GetAvailableComponentsAsync();
        }

        /// <summary>
        /// UpdateAllAvailableComponents 安装所有可以更新的组件。如果目前已是最新的则跳过。
        /// </summary>
        public void UpdateAllAvailableComponents(bool overwrite) {
            base.Channel.UpdateAllAvailableComponents(overwrite);
        }

        /// <summary>
        /// UpdateAllAvailableComponents 安装所有可以更新的组件。如果目前已是最新的则跳过。
        /// </summary>
        public System.Threading.Tasks.Task UpdateAllAvailableComponentsAsync(bool overwrite) {
            return base.Channel.UpdateAllAvailableComponentsAsync(overwrite);
        }

        /// <summary>
        /// UpdateSelectedComponents 安装所有指定可安装的组件。如果目前已是最新的则跳过。
        /// </summary>
        public void UpdateSelectedComponents(WDUpdateProgressApp.WDUpdateService.ComponentRelease bundle, bool overwrite) {
            base.Channel.UpdateSelectedComponents(bundle, overwrite);
        }

        /// <summary>
        /// UpdateSelectedComponents 安装所有指定可安装的组件。如果目前已是最新的则跳过。
        /// </summary>
        public System.Threading.Tasks.Task UpdateSelectedComponentsAsync(WDUpdateProgressApp.WDUpdateService.ComponentRelease bundle, bool overwrite) {
            return base.Channel.UpdateSelectedComponentsAsync(bundle, overwrite);
        }

        /// <summary>
        /// UpdateFromFile 指定可安装的组件更新包。
        /// </summary>
        public void UpdateFromFile(string path, bool overwrite) {
            base.Channel.UpdateFromFile(path, overwrite);
        }

        /// <summary>
        /// UpdateFromFile 指定可安装的组件更新包。
        /// </summary>
        public System.Threading.Tasks.Task UpdateFromFileAsync(string path, bool overwrite) {
            return base.Channel.UpdateFromFileAsync(path, overwrite);
        }

        /// <summary>
        /// ResumeUpdate 更新中断后继续安装未完成的组件更新包。
        /// </summary>
        public void ResumeUpdate() {
            base.Channel.ResumeUpdate();
        }

        /// <summary>
        /// ResumeUpdate 更新中断后继续安装未完成的组件更新包。
        /// </summary>
        public System.Threading.Tasks.Task ResumeUpdateAsync() {
            return base.Channel.ResumeUpdateAsync();
        }

        /// <summary>
        /// GetLastCheckTime 获取最近一次更新包检查时间。
        /// </summary>
        public System.DateTime GetLastCheckTime() {
            return base.Channel.GetLastCheckTime();
        }

        /// <summary>
        /// GetLastCheckTime 获取最近一次更新包检查时间。
        /// </summary>
        public System.Threading.Tasks.Task<System.DateTime> GetLastCheckTimeAsync() {
            return base.Channel.GetLastCheckTimeAsync();
        }

        /// <summary>
        /// GetLastUpdateTime 获取最近一次组件更新时间。
        /// </summary>
        public System.DateTime GetLastUpdateTime() {
            return base.Channel.GetLastUpdateTime();
        }

        /// <summary>
        /// GetLastUpdateTime 获取最近一次组件更新时间。
        /// </summary>
        public System.Threading.Tasks.Task<System.DateTime> GetLastUpdateTimeAsync() {
            return base.Channel.GetLastUpdateTimeAsync();
        }

        /// <summary>
        /// SetAutoInstallFlag 设置是否允许自动更新。
        /// </summary>
        public void SetAutoInstallFlag(bool autoOn) {
            base.Channel.SetAutoInstallFlag(autoOn);
        }

        /// <summary>
        /// SetAutoInstallFlag 设置是否允许自动更新。
        /// </summary>
        public System.Threading.Tasks.Task SetAutoInstallFlagAsync(bool autoOn) {
            return base.Channel.SetAutoInstallFlagAsync(autoOn);
        }

        /// <summary>
        /// SetAutoInstallHourOfDay 设置自动更新时钟小时。
        /// </summary>
        public void SetAutoInstallHourOfDay(int val) {
            base.Channel.SetAutoInstallHourOfDay(val);
        }

        /// <summary>
        /// SetAutoInstallHourOfDay 设置自动更新时钟小时。
        /// </summary>
        public System.Threading.Tasks.Task SetAutoInstallHourOfDayAsync(int val) {
            return base.Channel.SetAutoInstallHourOfDayAsync(val);
        }

        /// <summary>
        /// SetAutoInstallDayOfWeek 设置自动更新发生在每周的哪一天。
        /// </summary>
        public void SetAutoInstallDayOfWeek(int val) {
            base.Channel.SetAutoInstallDayOfWeek(val);
        }

        /// <summary>
        /// SetAutoInstallDayOfWeek 设置自动更新发生在每周的哪一天。
        /// </summary>
        public System.Threading.Tasks.Task SetAutoInstallDayOfWeekAsync(int val) {
            return base.Channel.SetAutoInstallDayOfWeekAsync(val);
        }

        /// <summary>
        /// SetAutoInstallDayOfMonth 设置自动更新发生在每月的哪一天。
        /// </summary>
        public void SetAutoInstallDayOfMonth(int val) {
            base.Channel.SetAutoInstallDayOfMonth(val);
        }

        /// <summary>
        /// SetAutoInstallDayOfMonth 设置自动更新发生在每月的哪一天。
        /// </summary>
        public System.Threading.Tasks.Task SetAutoInstallDayOfMonthAsync(int val) {
            return base.Channel.SetAutoInstallDayOfMonthAsync(val);
        }

        /// <summary>
        /// SetAutoInstallFrequency 设置检查更新的频率为每周，每月。
        /// </summary>
        public void SetAutoInstallFrequency(int val) {
            base.Channel.SetAutoInstallFrequency(val);
        }

        /// <summary>
        /// SetAutoInstallFrequency 设置检查更新的频率为每周，每月。
        /// </summary>
        public System.Threading.Tasks.Task SetAutoInstallFrequencyAsync(int val) {
            return base.Channel.SetAutoInstallFrequencyAsync(val);
        }

        /// <summary>
        /// GetAutoInstallFlag 获取是否允许自动更新。
        /// </summary>
        public bool GetAutoInstallFlag() {
            return base.Channel.GetAutoInstallFlag();
        }

        /// <summary>
        /// GetAutoInstallFlag 获取是否允许自动更新。
        /// </summary>
        public System.Threading.Tasks.Task<bool> GetAutoInstallFlagAsync() {
            return base.Channel.GetAutoInstallFlagAsync();
        }

        /// <summary>
        /// GetAutoInstallHourOfDay 获取自动更新时钟小时。
        /// </summary>
        public int GetAutoInstallHourOfDay() {
            return base.Channel.GetAutoInstallHourOfDay();
        }

        /// <summary>
        /// GetAutoInstallHourOfDay 获取自动更新时钟小时。
        /// </summary>
        public System.Threading.Tasks.Task<int> GetAutoInstallHourOfDayAsync() {
            return base.Channel.GetAutoInstallHourOfDayAsync();
        }

        /// <summary>
        /// GetAutoInstallDayOfWeek 获取自动更新发生在每周的哪一天。
        /// </summary>
        public int GetAutoInstallDayOfWeek() {
            return base.Channel.GetAutoInstallDayOfWeek();
        }

        /// <summary>
        /// GetAutoInstallDayOfWeek 获取自动更新发生在每周的哪一天。
        /// </summary>
        public System.Threading.Tasks.Task<int> GetAutoInstallDayOfWeekAsync() {
            return base.Channel.GetAutoInstallDayOfWeekAsync();
        }

        /// <summary>
        /// GetAutoInstallDayOfMonth 获取自动更新发生在每月的哪一天。
        /// </summary>
        public int GetAutoInstallDayOfMonth() {
            return base.Channel.GetAutoInstallDayOfMonth();
        }

        /// <summary>
        /// GetAutoInstallDayOfMonth 获取自动更新发生在每月的哪一天。
        /// </summary>
        public System.Threading.Tasks.Task<int> GetAutoInstallDayOfMonthAsync() {
            return base.Channel.GetAutoInstallDayOfMonthAsync();
        }

        /// <summary>
        /// GetAutoInstallFrequency 获取检查更新的频率为每周，每月。
        /// </summary>
        public int GetAutoInstallFrequency() {
            return base.Channel.GetAutoInstallFrequency();
        }

        /// <summary>
        /// GetAutoInstallFrequency 获取检查更新的频率为每周，每月。
        /// </summary>
        public System.Threading.Tasks.Task<int> GetAutoInstallFrequencyAsync() {
            return base.Channel.GetAutoInstallFrequencyAsync();
        }

        /// <summary>
        /// Cancel 中断更新计算。
        /// </summary>
        public void Cancel() {
            base.Channel.Cancel();
        }

        /// <summary>
        /// Cancel 中断更新计算。
        /// </summary>
        public System.Threading.Tasks.Task CancelAsync() {
            return base.Channel.CancelAsync();
        }

        /// <summary>
        /// UpdateSystemDefault 使用默认路径更新系统中的所有
        /// </summary>
        public void UpdateSystemDefault() {
            base.Channel.UpdateSystemDefault();
        }

        /// <summary>
        /// UpdateSystemDefault 使用默认路径更新系统中的所有
        /// </summary>
        public System.Threading.Tasks.Task UpdateSystemDefaultAsync() {
            return base.Channel.UpdateSystemDefaultAsync();
        }

        /// <summary>
        /// UpdateSystemPath 使用指定路径 更新系统中的所有。根据配置判断哪些类型可以执行更新
        /// </summary>
        public void UpdateSystemPath(string path) {
            base.Channel.UpdateSystemPath(path);
        }

        /// <summary>
        /// UpdateSystemPath 使用指定路径 更新系统中的所有。根据配置判断哪些类型可以执行更新
        /// </summary>
        public System.Threading.Tasks.Task UpdateSystemPathAsync(string path) {
            return base.Channel.UpdateSystemPathAsync(path);
        }

        /// <summary>
        /// UpdateSystemTest 使用指定路径 更新系统中的所有。根据配置判断哪些类型可以执行更新
        /// </summary>
        public void UpdateSystemTest(string path, bool test, bool overwrite) {
            base.Channel.UpdateSystemTest(path, test, overwrite);
        }

        /// <summary>
        /// UpdateSystemTest 使用指定路径 更新系统中的所有。根据配置判断哪些类型可以执行更新
        /// </summary>
        public System.Threading.Tasks.Task UpdateSystemTestAsync(string path, bool test, bool overwrite) {
            return base.Channel.UpdateSystemTestAsync(path, test, overwrite);
        }

        /// <summary>
        /// UpdateSystemTypeVersion 根据包中的类型名称和包版本更新 系统中他的最新版本。
        /// 
        /// e.g. type =&quot;CIMSDK&quot;, version=&quot;4.63&quot;
        /// </summary>
        public void UpdateSystemTypeVersion(string type, string version) {
            base.Channel.UpdateSystemTypeVersion(type, version);
        }

        /// <summary>
        /// UpdateSystemTypeVersion 根据包中的类型名称和包版本更新 系统中他的最新版本。
        /// 
        /// e.g. type =&quot;CIMSDK&quot;, version=&quot;4.63&quot;
        /// </summary>
        public System.Threading.Tasks.Task UpdateSystemTypeVersionAsync(string type, string version) {
            return base.Channel.UpdateSystemTypeVersionAsync(type, version);
        }

        /// <summary>
        /// UpdateSystemSpecifiedVersion 根据包中的类型名称和包版本更新系统中该组件的指定更新版本。
        /// </summary>
        public void UpdateSystemSpecifiedVersion(string type, string version, string newVersion) {
            base.Channel.UpdateSystemSpecifiedVersion(type, version, newVersion);
        }

        /// <summary>
        /// UpdateSystemSpecifiedVersion 根据包中的类型名称和包版本更新系统中该组件的指定更新版本。
        /// </summary>
        public System.Threading.Tasks.Task UpdateSystemSpecifiedVersionAsync(string type, string version, string newVersion) {
            return base.Channel.UpdateSystemSpecifiedVersionAsync(type, version, newVersion);
        }
    }
}
