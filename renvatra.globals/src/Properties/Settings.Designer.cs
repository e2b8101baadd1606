#pragma warning disable 1591

namespace RENVATRA.Properties {
    /// <summary>
    /// A configuraçăo de aplicaçăo do Visual Studio permite que as configuraçőes aplicativas e pessoais sejam armazenadas.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/services/exception.asmx")]
        public string lanrotor_globals_ExceptionServices_ExceptionServices {
            get {
                return ((string)(this["lanrotor_globals_ExceptionServices_ExceptionServices"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/services/2.0/feedback.asmx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string renvatra_globals_FeedbackWebServices_FeedbackServices {
            get {
                return ((string)(this["renvatra_globals_FeedbackWebServices_FeedbackServices"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/services/2.0/update.asmx")]
        public string renvatra_globals_UpdateWebServices_UpdateServices2 {
            get {
                return ((string)(this["renvatra_globals_UpdateWebServices_UpdateServices2"]));
            }
        }
        
        /// <summary>
        /// The address Internet.AssertInternetConnection fetches to test the connection; by default
        /// this machine, the real host belongs in the application's .config (applicationSettings).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/")]
        public string renvatra_globals_ConnectionTestUri {
            get {
                return ((string)(this["renvatra_globals_ConnectionTestUri"]));
            }
        }
    }
}
#pragma warning restore 1591
