namespace SelveNor.Properties {
    
    
    /// <summary>
    ///   User settings of the UI library, kept by SafeSettingsProvider in DataFolder\SelveNor.settings.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Configuration.SettingsProviderAttribute(typeof(global::SelveNor.SafeSettingsProvider))]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   Assembly-qualified name of a Control implementing IProgressControlSkin that replaces the
        ///   built-in ProgressControlSkin; empty for the built-in one.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProgressControlSkinType {
            get {
                return ((string)(this["ProgressControlSkinType"]));
            }
            set {
                this["ProgressControlSkinType"] = value;
            }
        }
    }
}
