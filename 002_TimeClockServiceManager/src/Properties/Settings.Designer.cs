namespace TimeClockServiceManager.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   The folder of the service's error logs (its NLog.config writes them there).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\ProgramData\\TimeClock\\Logs")]
        public string PathErrorLog {
            get {
                return ((string)(this["PathErrorLog"]));
            }
            set {
                this["PathErrorLog"] = value;
            }
        }
        
        /// <summary>
        ///   Seconds to wait for the service to start or stop.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int StartStopTimeout {
            get {
                return ((int)(this["StartStopTimeout"]));
            }
            set {
                this["StartStopTimeout"] = value;
            }
        }
    }
}
