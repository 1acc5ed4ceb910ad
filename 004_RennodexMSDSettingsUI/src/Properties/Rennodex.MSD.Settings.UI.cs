/*
 * Serves the settings UI's localized text through static string properties, each of which looks up
 * one named entry in the assembly's embedded resources. Every property goes through one shared
 * ResourceManager, which is built on first use and then reused. Each lookup also passes the shared
 * culture field, so setting Culture once changes the language that all later lookups return. A
 * second class exposes one process-wide ApplicationSettingsBase instance, marked synchronized when
 * it is created. No call order is required: the manager is built on demand, and if Culture is left
 * null, lookups follow the calling thread's current UI culture.
 */
namespace Rennodex.MSD.Settings.UI.Properties {
    /// <summary>
    /// The debugger treats these members as non-user code, so with Just My Code enabled it steps
    /// over them instead of stopping inside the lookups. The class is public, so its string
    /// properties can be reached from other assemblies. Its constructor stays internal, which keeps
    /// other assemblies from creating instances.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resources {
        
        /// <summary>
        /// Cached manager shared by every property in the class. It stays null until
        /// ResourceManager is first read, and nothing here clears it afterwards. Every later lookup
        /// therefore reuses the same manager and the resource sets it has already loaded for each
        /// culture.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture passed to every GetString call below. It starts as null, and ResourceManager
        /// treats a null culture as the calling thread's CurrentUICulture at the moment of the
        /// call. Because the field is static, one assignment affects lookups on every thread, not
        /// just the thread that set it.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is kept internal because every member is static and no caller needs an
        /// instance. The attribute silences the code-analysis rule that would otherwise report this
        /// constructor as never called.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        /// Marked Advanced so that editors with default IntelliSense settings hide it from
        /// completion lists. It is still fully usable by code that names it directly.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            // Creates the manager on first access and returns the cached one after that. Every
            // string property reads through here, so the first property read of any kind triggers
            // creation.
            get {
                // ReferenceEquals tests for null without going through any equality operator. The
                // test is not locked: two threads reading at the same moment may each build a
                // manager, and the one stored last is kept, while both resolve the same resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must exactly match the manifest name of the embedded resources
                    // in this assembly. If no matching neutral resources exist, the first
                    // GetString call throws MissingManifestResourceException instead of returning
                    // null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.MSD.Settings.UI.Properties.Resources", typeof(Resources).Assembly);
                    // The instance is fully built in a local before it is stored, so a reader that
                    // finds the field non-null never sees a half-constructed manager.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overrides the culture for every lookup in this class. Reading it returns null unless a
        /// value has been assigned, which means thread-culture behaviour is in effect.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The new value takes effect on the next property read, because each property calls
            // GetString again instead of caching its text. Strings already read and stored
            // elsewhere keep their old language. For example, after setting ru-RU, a lookup tries
            // ru-RU resources, then ru, then the neutral set in this assembly. Assigning null
            // restores the thread's UI culture.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// First of four message strings keyed under BaseValidationConverter. Like every property
        /// here, it returns whatever GetString finds for the exact key. If no culture in the
        /// fallback chain defines the key, the result is null, not an exception, so callers that
        /// format or display it must handle null.
        /// </summary>
        public static string BaseValidationConverter_ErrNotNumber {
            get {
                // Trace with Culture null and a thread UI culture of de-DE: the manager looks in
                // de-DE, then de, then neutral resources, and returns the first entry named
                // BaseValidationConverter_ErrNotNumber that it finds. The text is returned as
                // stored, with no formatting applied.
                return ResourceManager.GetString("BaseValidationConverter_ErrNotNumber", resourceCulture);
            }
        }
        
        public static string BaseValidationConverter_ErrNotRange {
            get {
                return ResourceManager.GetString("BaseValidationConverter_ErrNotRange", resourceCulture);
            }
        }
        
        public static string BaseValidationConverter_ErrRange {
            get {
                return ResourceManager.GetString("BaseValidationConverter_ErrRange", resourceCulture);
            }
        }
        
        public static string BaseValidationConverter_ErrSameRange {
            get {
                return ResourceManager.GetString("BaseValidationConverter_ErrSameRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three separate keys under CalibrationGas. Each is resolved on its own, so a translation
        /// that lacks one of them falls back to the neutral text for that entry only, while the
        /// other two stay translated.
        /// </summary>
        public static string CalibrationGas_BigFlow {
            get {
                return ResourceManager.GetString("CalibrationGas_BigFlow", resourceCulture);
            }
        }
        
        public static string CalibrationGas_Off {
            get {
                return ResourceManager.GetString("CalibrationGas_Off", resourceCulture);
            }
        }
        
        public static string CalibrationGas_SmallFlow {
            get {
                return ResourceManager.GetString("CalibrationGas_SmallFlow", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ControlPanel strings run from here to ControlPanel_TransferLine. Each property name
        /// is repeated verbatim as the lookup key. Renaming a property does not rename its key, and
        /// changing a key string without changing the resx entry name makes that property return
        /// null.
        /// </summary>
        public static string ControlPanel_CalibrationGas {
            get {
                return ResourceManager.GetString("ControlPanel_CalibrationGas", resourceCulture);
            }
        }
        
        public static string ControlPanel_CurrentSetup {
            get {
                return ResourceManager.GetString("ControlPanel_CurrentSetup", resourceCulture);
            }
        }
        
        public static string ControlPanel_FileName {
            get {
                return ResourceManager.GetString("ControlPanel_FileName", resourceCulture);
            }
        }
        
        public static string ControlPanel_IonSource {
            get {
                return ResourceManager.GetString("ControlPanel_IonSource", resourceCulture);
            }
        }
        
        public static string ControlPanel_LengthAnalysis {
            get {
                return ResourceManager.GetString("ControlPanel_LengthAnalysis", resourceCulture);
            }
        }
        
        public static string ControlPanel_MultiplierVoltage {
            get {
                return ResourceManager.GetString("ControlPanel_MultiplierVoltage", resourceCulture);
            }
        }
        
        public static string ControlPanel_ScanLength {
            get {
                return ResourceManager.GetString("ControlPanel_ScanLength", resourceCulture);
            }
        }
        
        public static string ControlPanel_ScanName {
            get {
                return ResourceManager.GetString("ControlPanel_ScanName", resourceCulture);
            }
        }
        
        public static string ControlPanel_ScanNumber {
            get {
                return ResourceManager.GetString("ControlPanel_ScanNumber", resourceCulture);
            }
        }
        
        public static string ControlPanel_ScanRange {
            get {
                return ResourceManager.GetString("ControlPanel_ScanRange", resourceCulture);
            }
        }
        
        public static string ControlPanel_SegmentsBeginTime {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsBeginTime", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is matched character for character against the resx entry name. Its spelling,
        /// including Catode, must be kept identical in both places or the lookup finds nothing.
        /// </summary>
        public static string ControlPanel_SegmentsCatodeState {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsCatodeState", resourceCulture);
            }
        }
        
        public static string ControlPanel_SegmentsCount {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsCount", resourceCulture);
            }
        }
        
        public static string ControlPanel_SegmentsEmissionCurrent {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsEmissionCurrent", resourceCulture);
            }
        }
        
        public static string ControlPanel_SegmentsGain {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsGain", resourceCulture);
            }
        }
        
        public static string ControlPanel_SegmentsName {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsName", resourceCulture);
            }
        }
        
        public static string ControlPanel_SegmentsNumber {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsNumber", resourceCulture);
            }
        }
        
        public static string ControlPanel_SegmentsScansCount {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsScansCount", resourceCulture);
            }
        }
        
        /// <summary>
        /// Resolved through the same cached manager and shared culture as its neighbours. The
        /// returned text is whatever the active culture's entry holds, with no trimming or
        /// formatting.
        /// </summary>
        public static string ControlPanel_SegmentsXFilter {
            get {
                return ResourceManager.GetString("ControlPanel_SegmentsXFilter", resourceCulture);
            }
        }
        
        public static string ControlPanel_SimWidth {
            get {
                return ResourceManager.GetString("ControlPanel_SimWidth", resourceCulture);
            }
        }
        
        public static string ControlPanel_TransferLine {
            get {
                return ResourceManager.GetString("ControlPanel_TransferLine", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three MassValidationRule messages. The properties return the raw entry text, so if an
        /// entry holds placeholders, the caller has to fill them, and it must supply as many
        /// arguments as the text expects.
        /// </summary>
        public static string MassValidationRule_ErrFormat {
            get {
                return ResourceManager.GetString("MassValidationRule_ErrFormat", resourceCulture);
            }
        }
        
        public static string MassValidationRule_ErrMin {
            get {
                return ResourceManager.GetString("MassValidationRule_ErrMin", resourceCulture);
            }
        }
        
        public static string MassValidationRule_ErrRange {
            get {
                return ResourceManager.GetString("MassValidationRule_ErrRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// MinMaxValidationRule keys. They follow the same lookup path, and like the others they
        /// can yield null for a culture chain that lacks the key.
        /// </summary>
        public static string MinMaxValidationRule_ErrFormat {
            get {
                return ResourceManager.GetString("MinMaxValidationRule_ErrFormat", resourceCulture);
            }
        }
        
        public static string MinMaxValidationRule_ErrRange {
            get {
                return ResourceManager.GetString("MinMaxValidationRule_ErrRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// MSDCommands keys. Each read performs a fresh GetString, so changing Culture is reflected
        /// in these strings the next time they are read.
        /// </summary>
        public static string MSDCommands_DeleteScan {
            get {
                return ResourceManager.GetString("MSDCommands_DeleteScan", resourceCulture);
            }
        }
        
        public static string MSDCommands_DeleteSegment {
            get {
                return ResourceManager.GetString("MSDCommands_DeleteSegment", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MSDEnumConverter strings run through MSDEnumConverter_Not, seven keys in all.
        /// Because each property calls GetString on every read and caches nothing, code that
        /// converts a value by reading one of these properties at conversion time picks up the
        /// culture active at that moment.
        /// </summary>
        public static string MSDEnumConverter_Ammiac {
            get {
                return ResourceManager.GetString("MSDEnumConverter_Ammiac", resourceCulture);
            }
        }
        
        public static string MSDEnumConverter_ChemicalIonization {
            get {
                return ResourceManager.GetString("MSDEnumConverter_ChemicalIonization", resourceCulture);
            }
        }
        
        public static string MSDEnumConverter_CO2 {
            get {
                return ResourceManager.GetString("MSDEnumConverter_CO2", resourceCulture);
            }
        }
        
        public static string MSDEnumConverter_ElectronicIonization {
            get {
                return ResourceManager.GetString("MSDEnumConverter_ElectronicIonization", resourceCulture);
            }
        }
        
        public static string MSDEnumConverter_Isobuthan {
            get {
                return ResourceManager.GetString("MSDEnumConverter_Isobuthan", resourceCulture);
            }
        }
        
        public static string MSDEnumConverter_Methan {
            get {
                return ResourceManager.GetString("MSDEnumConverter_Methan", resourceCulture);
            }
        }
        
        public static string MSDEnumConverter_Not {
            get {
                return ResourceManager.GetString("MSDEnumConverter_Not", resourceCulture);
            }
        }
        
        /// <summary>
        /// MSDMode keys, from CalibrationGas through TypeRegistration, including two with Cyrillic
        /// names. All of them resolve through the shared manager and culture field.
        /// </summary>
        public static string MSDMode_CalibrationGas {
            get {
                return ResourceManager.GetString("MSDMode_CalibrationGas", resourceCulture);
            }
        }
        
        /// <summary>
        /// Part of this key is written in Cyrillic, and the property name and key string use the
        /// same characters. GetString compares names case-sensitively by default, so the resx entry
        /// has to match this exact sequence of characters, underscores included.
        /// </summary>
        public static string MSDMode_chkMore_Больше_крутилок {
            get {
                return ResourceManager.GetString("MSDMode_chkMore_Больше_крутилок", resourceCulture);
            }
        }
        
        public static string MSDMode_Convert {
            get {
                return ResourceManager.GetString("MSDMode_Convert", resourceCulture);
            }
        }
        
        public static string MSDMode_FastScan {
            get {
                return ResourceManager.GetString("MSDMode_FastScan", resourceCulture);
            }
        }
        
        public static string MSDMode_FittingType {
            get {
                return ResourceManager.GetString("MSDMode_FittingType", resourceCulture);
            }
        }
        
        public static string MSDMode_GasReagent {
            get {
                return ResourceManager.GetString("MSDMode_GasReagent", resourceCulture);
            }
        }
        
        public static string MSDMode_GasReagentFlow {
            get {
                return ResourceManager.GetString("MSDMode_GasReagentFlow", resourceCulture);
            }
        }
        
        public static string MSDMode_IonSourceTemp {
            get {
                return ResourceManager.GetString("MSDMode_IonSourceTemp", resourceCulture);
            }
        }
        
        public static string MSDMode_LengthAnalyse {
            get {
                return ResourceManager.GetString("MSDMode_LengthAnalyse", resourceCulture);
            }
        }
        
        public static string MSDMode_ScanType {
            get {
                return ResourceManager.GetString("MSDMode_ScanType", resourceCulture);
            }
        }
        
        public static string MSDMode_TransferLineTemp {
            get {
                return ResourceManager.GetString("MSDMode_TransferLineTemp", resourceCulture);
            }
        }
        
        public static string MSDMode_TypeIonization {
            get {
                return ResourceManager.GetString("MSDMode_TypeIonization", resourceCulture);
            }
        }
        
        public static string MSDMode_TypeRegistration {
            get {
                return ResourceManager.GetString("MSDMode_TypeRegistration", resourceCulture);
            }
        }
        
        /// <summary>
        /// Another key that mixes Latin and Cyrillic characters. It is looked up exactly as
        /// written, with no transliteration or normalisation.
        /// </summary>
        public static string MSDMode_Выровнять_сканы {
            get {
                return ResourceManager.GetString("MSDMode_Выровнять_сканы", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three MSDModeNew keys, all with Cyrillic suffixes. Each follows the same exact-match
        /// lookup, and each falls back separately through the culture chain.
        /// </summary>
        public static string MSDModeNew_Вид {
            get {
                return ResourceManager.GetString("MSDModeNew_Вид", resourceCulture);
            }
        }
        
        public static string MSDModeNew_Простой {
            get {
                return ResourceManager.GetString("MSDModeNew_Простой", resourceCulture);
            }
        }
        
        public static string MSDModeNew_Экспертный {
            get {
                return ResourceManager.GetString("MSDModeNew_Экспертный", resourceCulture);
            }
        }
        
        /// <summary>
        /// A single NullValueToString key. Like the rest, the property itself returns null if the
        /// key is absent everywhere in the fallback chain, so it cannot be relied on as a
        /// guaranteed non-null default.
        /// </summary>
        public static string NullValueToString_DefValue {
            get {
                return ResourceManager.GetString("NullValueToString_DefValue", resourceCulture);
            }
        }
        
        /// <summary>
        /// A single ScanLengthValidationRule message. It is read fresh on every access, with no
        /// caching in this class beyond the manager's own resource sets.
        /// </summary>
        public static string ScanLengthValidationRule_ErrRange {
            get {
                return ResourceManager.GetString("ScanLengthValidationRule_ErrRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// The SegmentsEdit strings run through SegmentsEdit_Segments. SegmentsEdit_Catode follows
        /// the same exact-key rule as the ControlPanel key with the same spelling.
        /// </summary>
        public static string SegmentsEdit_BeginTime {
            get {
                return ResourceManager.GetString("SegmentsEdit_BeginTime", resourceCulture);
            }
        }
        
        public static string SegmentsEdit_Catode {
            get {
                return ResourceManager.GetString("SegmentsEdit_Catode", resourceCulture);
            }
        }
        
        public static string SegmentsEdit_EmissionCurrent {
            get {
                return ResourceManager.GetString("SegmentsEdit_EmissionCurrent", resourceCulture);
            }
        }
        
        public static string SegmentsEdit_Filter {
            get {
                return ResourceManager.GetString("SegmentsEdit_Filter", resourceCulture);
            }
        }
        
        public static string SegmentsEdit_Gain {
            get {
                return ResourceManager.GetString("SegmentsEdit_Gain", resourceCulture);
            }
        }
        
        public static string SegmentsEdit_Name {
            get {
                return ResourceManager.GetString("SegmentsEdit_Name", resourceCulture);
            }
        }
        
        public static string SegmentsEdit_Segments {
            get {
                return ResourceManager.GetString("SegmentsEdit_Segments", resourceCulture);
            }
        }
        
        /// <summary>
        /// A single SimWidthValidationRule message, resolved in the same way as the other
        /// validation texts.
        /// </summary>
        public static string SimWidthValidationRule_ErrRange {
            get {
                return ResourceManager.GetString("SimWidthValidationRule_ErrRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// Two Tag keys. Tag_ScanLengthFastFormat is returned unformatted like every other entry,
        /// so any substitution into its text happens in the caller.
        /// </summary>
        public static string Tag_ScanLength {
            get {
                return ResourceManager.GetString("Tag_ScanLength", resourceCulture);
            }
        }
        
        public static string Tag_ScanLengthFastFormat {
            get {
                return ResourceManager.GetString("Tag_ScanLengthFastFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// A single TextBoxWithDefaultValue key. It is looked up against the shared culture on each
        /// read.
        /// </summary>
        public static string TextBoxWithDefaultValue_ByDefault {
            get {
                return ResourceManager.GetString("TextBoxWithDefaultValue_ByDefault", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TSimChinaEdit strings run through the key ending in three underscores, and every one
        /// of their names contains Cyrillic. Each name serves directly as its lookup key.
        /// </summary>
        public static string TSimChinaEdit_Длительность_Sim_скана {
            get {
                return ResourceManager.GetString("TSimChinaEdit_Длительность_Sim_скана", resourceCulture);
            }
        }
        
        public static string TSimChinaEdit_Компоненты {
            get {
                return ResourceManager.GetString("TSimChinaEdit_Компоненты", resourceCulture);
            }
        }
        
        public static string TSimChinaEdit_Настройка {
            get {
                return ResourceManager.GetString("TSimChinaEdit_Настройка", resourceCulture);
            }
        }
        
        public static string TSimChinaEdit_Полный_ионный_ток {
            get {
                return ResourceManager.GetString("TSimChinaEdit_Полный_ионный_ток", resourceCulture);
            }
        }
        
        public static string TSimChinaEdit_Полярность {
            get {
                return ResourceManager.GetString("TSimChinaEdit_Полярность", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing three underscores are part of the key. Dropping or adding even one
        /// underscore means no entry matches, and the property returns null.
        /// </summary>
        public static string TSimChinaEdit_Построить_из_файла___ {
            get {
                return ResourceManager.GetString("TSimChinaEdit_Построить_из_файла___", resourceCulture);
            }
        }
        
        /// <summary>
        /// TSimEdit keys, from Length through WindowWidth. These are plain Latin keys under the
        /// same lookup rules.
        /// </summary>
        public static string TSimEdit_Length {
            get {
                return ResourceManager.GetString("TSimEdit_Length", resourceCulture);
            }
        }
        
        public static string TSimEdit_Masses {
            get {
                return ResourceManager.GetString("TSimEdit_Masses", resourceCulture);
            }
        }
        
        public static string TSimEdit_Name {
            get {
                return ResourceManager.GetString("TSimEdit_Name", resourceCulture);
            }
        }
        
        public static string TSimEdit_Polarity {
            get {
                return ResourceManager.GetString("TSimEdit_Polarity", resourceCulture);
            }
        }
        
        public static string TSimEdit_RetentionTime {
            get {
                return ResourceManager.GetString("TSimEdit_RetentionTime", resourceCulture);
            }
        }
        
        public static string TSimEdit_Settings {
            get {
                return ResourceManager.GetString("TSimEdit_Settings", resourceCulture);
            }
        }
        
        public static string TSimEdit_WindowWidth {
            get {
                return ResourceManager.GetString("TSimEdit_WindowWidth", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three TypeLengthAnalysis keys. Each reflects the culture active at read time.
        /// </summary>
        public static string TypeLengthAnalysis_MSDSet {
            get {
                return ResourceManager.GetString("TypeLengthAnalysis_MSDSet", resourceCulture);
            }
        }
        
        public static string TypeLengthAnalysis_SameChrom {
            get {
                return ResourceManager.GetString("TypeLengthAnalysis_SameChrom", resourceCulture);
            }
        }
        
        public static string TypeLengthAnalysis_Value {
            get {
                return ResourceManager.GetString("TypeLengthAnalysis_Value", resourceCulture);
            }
        }
        
        /// <summary>
        /// Two TypeRegistration keys, resolved in the same way as the rest.
        /// </summary>
        public static string TypeRegistration_Centroid {
            get {
                return ResourceManager.GetString("TypeRegistration_Centroid", resourceCulture);
            }
        }
        
        public static string TypeRegistration_Profile {
            get {
                return ResourceManager.GetString("TypeRegistration_Profile", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns only the text stored under this key. It reads no files and checks no path. Any
        /// use of the value as a file name is left to the caller.
        /// </summary>
        public static string Utils_LastSettingFileName {
            get {
                return ResourceManager.GetString("Utils_LastSettingFileName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three WeightValidationRule messages. If one of them is used as a format string, the
        /// caller has to supply the arguments its text expects.
        /// </summary>
        public static string WeightValidationRule_ValueMustBeIn {
            get {
                return ResourceManager.GetString("WeightValidationRule_ValueMustBeIn", resourceCulture);
            }
        }
        
        public static string WeightValidationRule_WrongDigit {
            get {
                return ResourceManager.GetString("WeightValidationRule_WrongDigit", resourceCulture);
            }
        }
        
        public static string WeightValidationRule_WrongValue {
            get {
                return ResourceManager.GetString("WeightValidationRule_WrongValue", resourceCulture);
            }
        }
        
        /// <summary>
        /// The WindowSetup strings run through WindowSetup_UserFileName and form the largest group
        /// in the class. Each is an independent lookup, so a partial translation mixes translated
        /// and neutral texts entry by entry.
        /// </summary>
        public static string WindowSetup_ActionExit {
            get {
                return ResourceManager.GetString("WindowSetup_ActionExit", resourceCulture);
            }
        }
        
        public static string WindowSetup_AnalysLength {
            get {
                return ResourceManager.GetString("WindowSetup_AnalysLength", resourceCulture);
            }
        }
        
        public static string WindowSetup_AskUser {
            get {
                return ResourceManager.GetString("WindowSetup_AskUser", resourceCulture);
            }
        }
        
        public static string WindowSetup_CalibrationGas {
            get {
                return ResourceManager.GetString("WindowSetup_CalibrationGas", resourceCulture);
            }
        }
        
        public static string WindowSetup_Cancel {
            get {
                return ResourceManager.GetString("WindowSetup_Cancel", resourceCulture);
            }
        }
        
        public static string WindowSetup_Catode {
            get {
                return ResourceManager.GetString("WindowSetup_Catode", resourceCulture);
            }
        }
        
        public static string WindowSetup_CatodeOff {
            get {
                return ResourceManager.GetString("WindowSetup_CatodeOff", resourceCulture);
            }
        }
        
        public static string WindowSetup_CatodeOn {
            get {
                return ResourceManager.GetString("WindowSetup_CatodeOn", resourceCulture);
            }
        }
        
        public static string WindowSetup_Config {
            get {
                return ResourceManager.GetString("WindowSetup_Config", resourceCulture);
            }
        }
        
        public static string WindowSetup_CurrentSet {
            get {
                return ResourceManager.GetString("WindowSetup_CurrentSet", resourceCulture);
            }
        }
        
        public static string WindowSetup_DeepVacuum {
            get {
                return ResourceManager.GetString("WindowSetup_DeepVacuum", resourceCulture);
            }
        }
        
        public static string WindowSetup_Description {
            get {
                return ResourceManager.GetString("WindowSetup_Description", resourceCulture);
            }
        }
        
        public static string WindowSetup_DirectCoilSpeed {
            get {
                return ResourceManager.GetString("WindowSetup_DirectCoilSpeed", resourceCulture);
            }
        }
        
        public static string WindowSetup_DirectCurrent {
            get {
                return ResourceManager.GetString("WindowSetup_DirectCurrent", resourceCulture);
            }
        }
        
        public static string WindowSetup_DirectInput {
            get {
                return ResourceManager.GetString("WindowSetup_DirectInput", resourceCulture);
            }
        }
        
        public static string WindowSetup_DirectSpeed {
            get {
                return ResourceManager.GetString("WindowSetup_DirectSpeed", resourceCulture);
            }
        }
        
        public static string WindowSetup_DirectTemperature {
            get {
                return ResourceManager.GetString("WindowSetup_DirectTemperature", resourceCulture);
            }
        }
        
        public static string WindowSetup_DirectTime {
            get {
                return ResourceManager.GetString("WindowSetup_DirectTime", resourceCulture);
            }
        }
        
        public static string WindowSetup_DontTurnOffGas {
            get {
                return ResourceManager.GetString("WindowSetup_DontTurnOffGas", resourceCulture);
            }
        }
        
        public static string WindowSetup_Duration {
            get {
                return ResourceManager.GetString("WindowSetup_Duration", resourceCulture);
            }
        }
        
        public static string WindowSetup_EconomyMode {
            get {
                return ResourceManager.GetString("WindowSetup_EconomyMode", resourceCulture);
            }
        }
        
        public static string WindowSetup_EmissionCurrent {
            get {
                return ResourceManager.GetString("WindowSetup_EmissionCurrent", resourceCulture);
            }
        }
        
        public static string WindowSetup_EnterGasReagent {
            get {
                return ResourceManager.GetString("WindowSetup_EnterGasReagent", resourceCulture);
            }
        }
        
        public static string WindowSetup_Filter {
            get {
                return ResourceManager.GetString("WindowSetup_Filter", resourceCulture);
            }
        }
        
        public static string WindowSetup_Gain {
            get {
                return ResourceManager.GetString("WindowSetup_Gain", resourceCulture);
            }
        }
        
        public static string WindowSetup_GasReagent {
            get {
                return ResourceManager.GetString("WindowSetup_GasReagent", resourceCulture);
            }
        }
        
        public static string WindowSetup_GasReagentFlow {
            get {
                return ResourceManager.GetString("WindowSetup_GasReagentFlow", resourceCulture);
            }
        }
        
        public static string WindowSetup_IonsourceTemp {
            get {
                return ResourceManager.GetString("WindowSetup_IonsourceTemp", resourceCulture);
            }
        }
        
        public static string WindowSetup_Masses {
            get {
                return ResourceManager.GetString("WindowSetup_Masses", resourceCulture);
            }
        }
        
        public static string WindowSetup_MeasureUnit {
            get {
                return ResourceManager.GetString("WindowSetup_MeasureUnit", resourceCulture);
            }
        }
        
        public static string WindowSetup_Min {
            get {
                return ResourceManager.GetString("WindowSetup_Min", resourceCulture);
            }
        }
        
        public static string WindowSetup_Mode {
            get {
                return ResourceManager.GetString("WindowSetup_Mode", resourceCulture);
            }
        }
        
        public static string WindowSetup_Name {
            get {
                return ResourceManager.GetString("WindowSetup_Name", resourceCulture);
            }
        }
        
        /// <summary>
        /// WindowSetup_Ok and WindowShutDown_Ok are distinct keys. Each resolves separately, and
        /// their texts may differ across cultures.
        /// </summary>
        public static string WindowSetup_Ok {
            get {
                return ResourceManager.GetString("WindowSetup_Ok", resourceCulture);
            }
        }
        
        public static string WindowSetup_Polarity {
            get {
                return ResourceManager.GetString("WindowSetup_Polarity", resourceCulture);
            }
        }
        
        public static string WindowSetup_PositivePolarity {
            get {
                return ResourceManager.GetString("WindowSetup_PositivePolarity", resourceCulture);
            }
        }
        
        public static string WindowSetup_RealDuration {
            get {
                return ResourceManager.GetString("WindowSetup_RealDuration", resourceCulture);
            }
        }
        
        public static string WindowSetup_Rel_DC_RF {
            get {
                return ResourceManager.GetString("WindowSetup_Rel_DC_RF", resourceCulture);
            }
        }
        
        public static string WindowSetup_RodePolarity {
            get {
                return ResourceManager.GetString("WindowSetup_RodePolarity", resourceCulture);
            }
        }
        
        public static string WindowSetup_ScanSpeed {
            get {
                return ResourceManager.GetString("WindowSetup_ScanSpeed", resourceCulture);
            }
        }
        
        public static string WindowSetup_SegmentBegin {
            get {
                return ResourceManager.GetString("WindowSetup_SegmentBegin", resourceCulture);
            }
        }
        
        public static string WindowSetup_Segments {
            get {
                return ResourceManager.GetString("WindowSetup_Segments", resourceCulture);
            }
        }
        
        public static string WindowSetup_Setup {
            get {
                return ResourceManager.GetString("WindowSetup_Setup", resourceCulture);
            }
        }
        
        public static string WindowSetup_SimWidth {
            get {
                return ResourceManager.GetString("WindowSetup_SimWidth", resourceCulture);
            }
        }
        
        public static string WindowSetup_StartTime {
            get {
                return ResourceManager.GetString("WindowSetup_StartTime", resourceCulture);
            }
        }
        
        public static string WindowSetup_TimeIsWrong {
            get {
                return ResourceManager.GetString("WindowSetup_TimeIsWrong", resourceCulture);
            }
        }
        
        public static string WindowSetup_Title {
            get {
                return ResourceManager.GetString("WindowSetup_Title", resourceCulture);
            }
        }
        
        public static string WindowSetup_TransferlineTemp {
            get {
                return ResourceManager.GetString("WindowSetup_TransferlineTemp", resourceCulture);
            }
        }
        
        public static string WindowSetup_TurnOffGas {
            get {
                return ResourceManager.GetString("WindowSetup_TurnOffGas", resourceCulture);
            }
        }
        
        public static string WindowSetup_TypeIonization {
            get {
                return ResourceManager.GetString("WindowSetup_TypeIonization", resourceCulture);
            }
        }
        
        public static string WindowSetup_TypeRegistration {
            get {
                return ResourceManager.GetString("WindowSetup_TypeRegistration", resourceCulture);
            }
        }
        
        public static string WindowSetup_UseDirectInput {
            get {
                return ResourceManager.GetString("WindowSetup_UseDirectInput", resourceCulture);
            }
        }
        
        public static string WindowSetup_UserFileName {
            get {
                return ResourceManager.GetString("WindowSetup_UserFileName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The WindowShutDown strings run through WindowShutDown_TransferLineTemp. They share the
        /// same manager and culture as every group above.
        /// </summary>
        public static string WindowShutDown_CancelShutDown {
            get {
                return ResourceManager.GetString("WindowShutDown_CancelShutDown", resourceCulture);
            }
        }
        
        public static string WindowShutDown_CanTurnOff {
            get {
                return ResourceManager.GetString("WindowShutDown_CanTurnOff", resourceCulture);
            }
        }
        
        public static string WindowShutDown_CoolingIonSource {
            get {
                return ResourceManager.GetString("WindowShutDown_CoolingIonSource", resourceCulture);
            }
        }
        
        public static string WindowShutDown_IonSourceTemp {
            get {
                return ResourceManager.GetString("WindowShutDown_IonSourceTemp", resourceCulture);
            }
        }
        
        public static string WindowShutDown_Ok {
            get {
                return ResourceManager.GetString("WindowShutDown_Ok", resourceCulture);
            }
        }
        
        public static string WindowShutDown_TimePast {
            get {
                return ResourceManager.GetString("WindowShutDown_TimePast", resourceCulture);
            }
        }
        
        public static string WindowShutDown_Title {
            get {
                return ResourceManager.GetString("WindowShutDown_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the last property of the class. Like all the others, it performs one GetString
        /// call per read and returns null for a key missing from the whole fallback chain.
        /// </summary>
        public static string WindowShutDown_TransferLineTemp {
            get {
                return ResourceManager.GetString("WindowShutDown_TransferLineTemp", resourceCulture);
            }
        }
    }
}

namespace Rennodex.MSD.Settings.UI.Properties {
    
    
    /// <summary>
    /// Holds the application settings under one shared instance. The class is sealed, so no derived
    /// settings class can replace it. It is internal, so only this assembly can reach it.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Built once, when the type is initialized, before Default can return it. Synchronized
        /// marks the instance as synchronized and returns it, which is why the cast back to
        /// Settings succeeds. Property access on the instance is then serialized between threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Returns the same instance on every call. All code that reads or saves settings through
        /// Default therefore shares one set of values in memory.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
