namespace LANROTOR.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerato" +
        "r", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/services/unlock.asmx")]
        public string lanrotor_recordsets_UnlockServices_UnlockServices {
            get {
                return ((string)(this["lanrotor_recordsets_UnlockServices_UnlockServices"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/services/usage.asmx")]
        public string lanrotor_recordsets_UsageServices_UsageServices {
            get {
                return ((string)(this["lanrotor_recordsets_UsageServices_UsageServices"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/services/update.asmx")]
        public string lanrotor_recordsets_UpdateServices_UpdateServices {
            get {
                return ((string)(this["lanrotor_recordsets_UpdateServices_UpdateServices"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/services/2.0/unlock.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string lanrotor_system_UnlockWebServices_UnlockServices2 {
            get {
                return ((string)(this["lanrotor_system_UnlockWebServices_UnlockServices2"]));
            }
        }
    }
}
