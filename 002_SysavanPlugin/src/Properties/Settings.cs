/*
 * Gives typed access to per-user values kept by ApplicationSettingsBase, all through the one
 * shared instance in Default. Each property getter reads the stored object under its key and casts
 * it back to the property type, and each setter writes the value under the same key. While no
 * value is stored for the user, the text in DefaultSettingValueAttribute is converted to the
 * property type and returned. Written values live in memory and reach the user's settings file
 * only when Save is called on the instance.
 */
namespace SysavanPlugin.Properties {
    /// <summary>
    /// User settings of Energetic3 (also read by the plug-ins): display accuracy, the Ostwald
    /// solubility coefficients of the gases in oil (IEC 60599, 20 °C), units, report type and the
    /// last selection.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Built once, when the type is first used. Synchronized marks the instance so that reads
        /// and writes of its values from several threads go through a lock.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Every caller gets this same object, so a value set in one place is seen at once by every
        /// other reader in the process.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Reads True for a user who has no stored value yet, and False only after something
        /// assigns False.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FirstStart {
            get {
                // The key must equal the property name, because ApplicationSettingsBase registers
                // each setting under its property's name. A key with no such setting throws
                // SettingsPropertyNotFoundException, and a stored object of another type fails the
                // cast with InvalidCastException.
                return ((bool)(this["FirstStart"]));
            }
            set {
                // A SettingChanging handler can cancel this write, which leaves the old value in
                // place; otherwise PropertyChanged is raised after the value is stored.
                this["FirstStart"] = value;
            }
        }

        /// <summary>
        /// Empty text until a project name is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastProject {
            get {
                return ((string)(this["LastProject"]));
            }
            set {
                this["LastProject"] = value;
            }
        }

        /// <summary>
        /// Starts at 0 until an index is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastTransformer {
            get {
                return ((int)(this["LastTransformer"]));
            }
            set {
                this["LastTransformer"] = value;
            }
        }

        /// <summary>
        /// The key keeps the property's spelling exactly. Renaming only the property or only the
        /// string breaks the lookup. Renaming both leaves any value stored under the old key
        /// unread, so users get the default 2 again.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Acccuracy {
            get {
                return ((int)(this["Acccuracy"]));
            }
            set {
                this["Acccuracy"] = value;
            }
        }

        /// <summary>
        /// Kept apart from Acccuracy, so the two can hold different values. Both start at 2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int AcccuracyPassport {
            get {
                return ((int)(this["AcccuracyPassport"]));
            }
            set {
                this["AcccuracyPassport"] = value;
            }
        }

        /// <summary>
        /// The default 0.05 applies only until the user stores another number; after that, readers
        /// get the stored value. The same holds for every B-prefixed coefficient below.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.05")]
        public double BH2 {
            get {
                return ((double)(this["BH2"]));
            }
            set {
                this["BH2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.17")]
        public double BO2 {
            get {
                return ((double)(this["BO2"]));
            }
            set {
                this["BO2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.09")]
        public double BN2 {
            get {
                return ((double)(this["BN2"]));
            }
            set {
                this["BN2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.12")]
        public double BCO {
            get {
                return ((double)(this["BCO"]));
            }
            set {
                this["BCO"] = value;
            }
        }

        /// <summary>
        /// Defaults to 1.08, the largest of the first five coefficients.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.08")]
        public double BCO2 {
            get {
                return ((double)(this["BCO2"]));
            }
            set {
                this["BCO2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.43")]
        public double BCH4 {
            get {
                return ((double)(this["BCH4"]));
            }
            set {
                this["BCH4"] = value;
            }
        }

        /// <summary>
        /// The last three coefficients default to 1.2, 1.7 and 2.4.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.2")]
        public double BC2H2 {
            get {
                return ((double)(this["BC2H2"]));
            }
            set {
                this["BC2H2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.7")]
        public double BC2H4 {
            get {
                return ((double)(this["BC2H4"]));
            }
            set {
                this["BC2H4"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.4")]
        public double BC2H6 {
            get {
                return ((double)(this["BC2H6"]));
            }
            set {
                this["BC2H6"] = value;
            }
        }

        /// <summary>
        /// A per-user switch that reads False until it is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IEEE {
            get {
                return ((bool)(this["IEEE"]));
            }
            set {
                this["IEEE"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecommendedOneAndHalf {
            get {
                return ((bool)(this["RecommendedOneAndHalf"]));
            }
            set {
                this["RecommendedOneAndHalf"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowNotAnalysedComponent {
            get {
                return ((bool)(this["ShowNotAnalysedComponent"]));
            }
            set {
                this["ShowNotAnalysedComponent"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowMainGasDefectWithoutExceeding {
            get {
                return ((bool)(this["ShowMainGasDefectWithoutExceeding"]));
            }
            set {
                this["ShowMainGasDefectWithoutExceeding"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VerifiedVisibility {
            get {
                return ((bool)(this["VerifiedVisibility"]));
            }
            set {
                this["VerifiedVisibility"] = value;
            }
        }

        /// <summary>
        /// "VOLUMEPERCENT" must be the name of a PlugIn.ConcentrationUnit member, or the default
        /// cannot be converted. This setting and UnitConcentrationForEnter are stored separately,
        /// so the two can hold different units.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VOLUMEPERCENT")]
        public global::PlugIn.ConcentrationUnit UnitConcentrationForTransformer {
            get {
                // The stored value is the enum itself, so the cast only unboxes it.
                return ((global::PlugIn.ConcentrationUnit)(this["UnitConcentrationForTransformer"]));
            }
            set {
                this["UnitConcentrationForTransformer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VOLUMEPERCENT")]
        public global::PlugIn.ConcentrationUnit UnitConcentrationForEnter {
            get {
                return ((global::PlugIn.ConcentrationUnit)(this["UnitConcentrationForEnter"]));
            }
            set {
                this["UnitConcentrationForEnter"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseOtherLimitValues {
            get {
                return ((bool)(this["UseOtherLimitValues"]));
            }
            set {
                this["UseOtherLimitValues"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRoundToIntDay {
            get {
                return ((bool)(this["IsRoundToIntDay"]));
            }
            set {
                this["IsRoundToIntDay"] = value;
            }
        }

        /// <summary>
        /// "Xlsx" must name a member of PlugIn.ReportPlugin for the default to convert.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Xlsx")]
        public global::PlugIn.ReportPlugin SelectedReportPlugin {
            get {
                return ((global::PlugIn.ReportPlugin)(this["SelectedReportPlugin"]));
            }
            set {
                this["SelectedReportPlugin"] = value;
            }
        }

        /// <summary>
        /// Off until the user turns it on.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCreateDatabaseDump {
            get {
                return ((bool)(this["IsCreateDatabaseDump"]));
            }
            set {
                this["IsCreateDatabaseDump"] = value;
            }
        }
    }
}
