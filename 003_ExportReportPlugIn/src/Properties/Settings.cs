/*
 * Holds the per-user options of the report export in one shared, thread-synchronized instance,
 * Default. Each property reads and writes its value under a key equal to its own name, and falls
 * back to the text of DefaultSettingValueAttribute while nothing is stored.
 */
namespace ExportReportPlugIn.Properties {
    /// <summary>
    /// Settings of the report export: whether its tab is shown, the header texts and the logo with
    /// its place.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Created once, on the type's first use; every caller in the process shares this instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// On (True) for a user with no stored value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsEnabled {
            get {
                return ((bool)(this["IsEnabled"]));
            }
            set {
                this["IsEnabled"] = value;
            }
        }

        /// <summary>
        /// The three header texts are separate keys and all start empty, so each of the left,
        /// center and right parts can be set without touching the others.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LeftHeaderText {
            get {
                return ((string)(this["LeftHeaderText"]));
            }
            set {
                this["LeftHeaderText"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CenterHeaderText {
            get {
                return ((string)(this["CenterHeaderText"]));
            }
            set {
                this["CenterHeaderText"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RightHeaderText {
            get {
                return ((string)(this["RightHeaderText"]));
            }
            set {
                this["RightHeaderText"] = value;
            }
        }

        /// <summary>
        /// Empty until a logo file is chosen. The value is only a stored string; nothing here
        /// checks that the file exists.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogoPath {
            get {
                return ((string)(this["LogoPath"]));
            }
            set {
                this["LogoPath"] = value;
            }
        }

        /// <summary>
        /// "LEFT" must match a member name of PlugIn.HeaderFooterLocation so the default can be
        /// converted to the enum.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LEFT")]
        public global::PlugIn.HeaderFooterLocation ImageHeaderFooterLocation {
            get {
                return ((global::PlugIn.HeaderFooterLocation)(this["ImageHeaderFooterLocation"]));
            }
            set {
                this["ImageHeaderFooterLocation"] = value;
            }
        }
    }
}
