namespace Rennodex.Msd.AutoTune.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Rennodex.Msd.AutoTune.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CathodeTest {
            get {
                return ResourceManager.GetString("CathodeTest", resourceCulture);
            }
        }
        
        internal static string CathodeTest_Emission {
            get {
                return ResourceManager.GetString("CathodeTest_Emission", resourceCulture);
            }
        }
        
        internal static string DetectorTest {
            get {
                return ResourceManager.GetString("DetectorTest", resourceCulture);
            }
        }
        
        internal static string DetectorTest_Dynode {
            get {
                return ResourceManager.GetString("DetectorTest_Dynode", resourceCulture);
            }
        }
        
        internal static string DetectorTest_Multiplier {
            get {
                return ResourceManager.GetString("DetectorTest_Multiplier", resourceCulture);
            }
        }
        
        internal static string FreqTest {
            get {
                return ResourceManager.GetString("FreqTest", resourceCulture);
            }
        }
        
        internal static string FreqTest_Frequency {
            get {
                return ResourceManager.GetString("FreqTest_Frequency", resourceCulture);
            }
        }
        
        internal static string GainTest {
            get {
                return ResourceManager.GetString("GainTest", resourceCulture);
            }
        }
        
        internal static string GainTest_Height {
            get {
                return ResourceManager.GetString("GainTest_Height", resourceCulture);
            }
        }
        
        internal static string IonRatioTune {
            get {
                return ResourceManager.GetString("IonRatioTune", resourceCulture);
            }
        }
        
        internal static string LeakTest {
            get {
                return ResourceManager.GetString("LeakTest", resourceCulture);
            }
        }
        
        internal static string LeakTest_GasIsOff {
            get {
                return ResourceManager.GetString("LeakTest_GasIsOff", resourceCulture);
            }
        }
        
        internal static string LeakTest_GasIsOn {
            get {
                return ResourceManager.GetString("LeakTest_GasIsOn", resourceCulture);
            }
        }
        
        internal static string LeakTest_Leakage {
            get {
                return ResourceManager.GetString("LeakTest_Leakage", resourceCulture);
            }
        }
        
        internal static string LensTest {
            get {
                return ResourceManager.GetString("LensTest", resourceCulture);
            }
        }
        
        internal static string LensTune_ElectronLens {
            get {
                return ResourceManager.GetString("LensTune_ElectronLens", resourceCulture);
            }
        }
        
        internal static string LensTune_ElectronsEnergy {
            get {
                return ResourceManager.GetString("LensTune_ElectronsEnergy", resourceCulture);
            }
        }
        
        internal static string LensTune_EmissionCurrent {
            get {
                return ResourceManager.GetString("LensTune_EmissionCurrent", resourceCulture);
            }
        }
        
        internal static string LensTune_Lens1 {
            get {
                return ResourceManager.GetString("LensTune_Lens1", resourceCulture);
            }
        }
        
        internal static string LensTune_Lens2 {
            get {
                return ResourceManager.GetString("LensTune_Lens2", resourceCulture);
            }
        }
        
        internal static string LensTune_Lens3 {
            get {
                return ResourceManager.GetString("LensTune_Lens3", resourceCulture);
            }
        }
        
        internal static string LensTune_PrefilterOffset {
            get {
                return ResourceManager.GetString("LensTune_PrefilterOffset", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest {
            get {
                return ResourceManager.GetString("PowerSupplyTest", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_AnalogPartN15 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_AnalogPartN15", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_AnalogPartP15 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_AnalogPartP15", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_AnalogPartP5 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_AnalogPartP5", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_DcBoardN550 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_DcBoardN550", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_DcBoardP550 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_DcBoardP550", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_DetectorN19 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_DetectorN19", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_DetectorP19 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_DetectorP19", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_DigitalPartP5 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_DigitalPartP5", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_GeneratorCurrent {
            get {
                return ResourceManager.GetString("PowerSupplyTest_GeneratorCurrent", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_GeneratorN24 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_GeneratorN24", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_GeneratorP28 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_GeneratorP28", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_GeneratorP36 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_GeneratorP36", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_LensesN150 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_LensesN150", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_LensesP150 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_LensesP150", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_P24 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_P24", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_Processor {
            get {
                return ResourceManager.GetString("PowerSupplyTest_Processor", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_ProcessorCore {
            get {
                return ResourceManager.GetString("PowerSupplyTest_ProcessorCore", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_ProcessorFlash {
            get {
                return ResourceManager.GetString("PowerSupplyTest_ProcessorFlash", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_ProcessorRom {
            get {
                return ResourceManager.GetString("PowerSupplyTest_ProcessorRom", resourceCulture);
            }
        }
        
        internal static string PowerSupplyTest_VacuumP12 {
            get {
                return ResourceManager.GetString("PowerSupplyTest_VacuumP12", resourceCulture);
            }
        }
        
        internal static string ReportTest {
            get {
                return ResourceManager.GetString("ReportTest", resourceCulture);
            }
        }
        
        internal static string ReportTest_Failed {
            get {
                return ResourceManager.GetString("ReportTest_Failed", resourceCulture);
            }
        }
        
        internal static string ReportTest_Passed {
            get {
                return ResourceManager.GetString("ReportTest_Passed", resourceCulture);
            }
        }
        
        internal static string ReportTune {
            get {
                return ResourceManager.GetString("ReportTune", resourceCulture);
            }
        }
        
        internal static string RodTest {
            get {
                return ResourceManager.GetString("RodTest", resourceCulture);
            }
        }
        
        internal static string RodTest_Bender {
            get {
                return ResourceManager.GetString("RodTest_Bender", resourceCulture);
            }
        }
        
        internal static string SystemTest {
            get {
                return ResourceManager.GetString("SystemTest", resourceCulture);
            }
        }
        
        internal static string SystemTest_LineTemperature {
            get {
                return ResourceManager.GetString("SystemTest_LineTemperature", resourceCulture);
            }
        }
        
        internal static string SystemTest_SourceTemperature {
            get {
                return ResourceManager.GetString("SystemTest_SourceTemperature", resourceCulture);
            }
        }
        
        internal static string SystemTest_Vacuum {
            get {
                return ResourceManager.GetString("SystemTest_Vacuum", resourceCulture);
            }
        }
        
        internal static string TestReportTemplate {
            get {
                return ResourceManager.GetString("TestReportTemplate", resourceCulture);
            }
        }
        
        internal static string TuneReportTemplate {
            get {
                return ResourceManager.GetString("TuneReportTemplate", resourceCulture);
            }
        }
    }
}
