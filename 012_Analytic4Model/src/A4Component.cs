/*
 * Result-side records for the components found in an injection. A4Components and A4CalcComponents
 * each wrap an array plus an A4Extra, and every component is keyed by a string id. A component
 * links its retention through IA4PeakRetention (A4PeakRetention is the implementation in this
 * file), a concentration with a delta, and per-mass peaks in A4MsdPeaks. Supporting types describe
 * detector and build settings and ten dynamic formula result slots. All are property bags with no
 * behaviour.
 */
namespace Analytic4.Model
{
    /// <summary>
    /// time and index are PercentValue pairs, each holding a value and a percent. begin_time and
    /// end_time are separate nullable bounds, and nothing here enforces their order.
    /// </summary>
    public class A4PeakRetention : IA4PeakRetention
    {
        public PercentValue time { get; set; }
        public PercentValue index { get; set; }
        public double? begin_time { get; set; }
        public double? end_time { get; set; }
    }
    
    public class A4PlanSource
    {
        public string profile_id { get; set; }

        public string event_id { get; set; }

        public string task_id { get; set; }
    }
    
    /// <summary>
    /// Unlike most of the model, massNum, mass and preMass are non-nullable here, so an unset
    /// detector reports 0 rather than null.
    /// </summary>
    public class A4DetectorInfo
    {
        public string name { get; set; }
        public string adds { get; set; }
        public string componentId { get; set; }
        public string componentName { get; set; }
        public int massNum { get; set; }
        public double mass { get; set; }
        public double preMass { get; set; }
    }

    public class A4MSDQ3BuildInfo
    {
        /// <summary>
        /// Identifies the component by an integer index, whereas A4DetectorInfo uses the string
        /// componentId.
        /// </summary>
        public int componentIdx { get; set; }

        public string componentName { get; set; }

        public int massNum { get; set; }

        public double mass { get; set; }

        public double preMass { get; set; }
    }


    public class A4DMDInfo
    {
        /// <summary>
        /// start_scan and end_scan are doubles while count_per_scan is an int; all three default to
        /// 0 when unset.
        /// </summary>
        public double start_scan { get; set; }

        public double end_scan { get; set; }

        public int count_per_scan { get; set; }

        public A4DMDBuildChannel[] panel_channels { get; set; }
    }

    public class A4DMDBuildChannel
    {
        public double wave { get; set; }

        public double waveWidth { get; set; }

        public double suppresion { get; set; }
        
        public double suppresionWidth { get; set; }
    }

    /// <summary>
    /// The ten slots are typed dynamic, so any object can be stored in them. Member access on them
    /// is resolved only at run time, so a misspelled member compiles and fails only when used.
    /// </summary>
    public class A4UserFormulaResults
    {
        public dynamic result0 { get; set; }

        public dynamic result1 { get; set; }

        public dynamic result2 { get; set; }

        public dynamic result3 { get; set; }

        public dynamic result4 { get; set; }

        public dynamic result5 { get; set; }

        public dynamic result6 { get; set; }

        public dynamic result7 { get; set; }

        public dynamic result8 { get; set; }

        public dynamic result9 { get; set; }
    }

    public class A4Components
    {
        public A4Component[] values { get; set; }

        public A4Extra extra { get; set; }
    }
    public class A4Component
    {
        public string id { get; set; }
        /// <summary>
        /// Typed as the interface, so any IA4PeakRetention implementation can be assigned, not only
        /// A4PeakRetention.
        /// </summary>
        public IA4PeakRetention retention { get; set; }

        public DeltaValue concentration { get; set; }
        public A4MsdPeaks msdPeaks { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4MsdPeaks
    {
        public A4MsdPeak[] values { get; set; }

        public A4Extra extra { get; set; }
    }

    /// <summary>
    /// massNum, pre_mass and mass are non-nullable and default to 0. relation, area, height and
    /// pass are nullable, so an unmeasured peak can leave them null. Nothing here checks that
    /// relation lies between minRelation and maxRelation.
    /// </summary>
    public class A4MsdPeak
    {
        public string id { get; set; }

        public int massNum { get; set; }

        public double? relation { get; set; }

        public double? minRelation { get; set; }

        public double? maxRelation { get; set; }

        public double pre_mass { get; set; }

        public double mass { get; set; }

        public double? area { get; set; }

        public double? height { get; set; }

        public A4PeakPoints points { get; set; }

        public bool? is_points_edited { get; set; }

        public bool? pass { get; set; }
    }

    public class A4CalcComponents
    {
        public A4CalcComponent[] values { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4CalcComponent
    {
        public string id { get; set; }
        public A4UserFormulaResults formulaResults { get; set; }
        public DeltaValue concentration { get; set; }
        /// <summary>
        /// Has the same DeltaValue shape as concentration, a value and a delta, kept as a separate
        /// figure.
        /// </summary>
        public DeltaValue pre_concentration {get;set;}

        public A4Extra extra { get; set; }
    }
}
