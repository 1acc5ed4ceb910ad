/*
 * Definition of an analysis method. A4Method carries identity, locking and versioning data, a
 * passport, calibration data (graduation41 and levels), processes, filters, user formulas, custom
 * names and an untyped report. Each component is an A4MethodComponent, which combines detector
 * info, response and identification settings, a concentration, a retention, MSD identifications,
 * its own graduation and formula references. The ScriptTypeAttr, NotNullAttr and NullAttr tags
 * come from the CodeGenerator namespace and add no run-time behaviour to these classes.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4Method
    {
        public int? id { get; set; }

        public int? lock_num { get; set; }

        [ScriptTypeAttr(ScriptTypes.Date)]
        public string date { get; set; }

        public bool? isDataPack { get; set; }

        public string name { get; set; }

        /// <summary>
        /// version is a non-nullable int, so it reads 0 when never set.
        /// </summary>
        [NotNullAttr]
        public int version { get; set; }

        /// <summary>
        /// date_version is a string, so it can still hold null at run time whatever attributes it
        /// carries.
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.Date)]
        [NotNullAttr]
        public string date_version { get; set; }

        public A4MethodPassport passport { get; set; }

        public A4MethodGraduation41 graduation41 { get; set; }

        public A4GradLevels levels { get; set; }

        public A4Processes processes { get; set; }

        public A4Filters filters { get; set; }

        public A4UserFormulas formulas { get; set; }

        public A4CustomNames custom_names { get; set; }

        public object report { get; set; }

        public A4MethodExtra extra { get; set; }
    }

    public class A4CustomNames
    {
        public A4CustomName[] values { get; set; }
        public A4Extra extra { get; set; }
    }

    public class A4CustomName
    {
        public string name { get; set; }
        public string newName { get; set; }
        public string group { get; set; }
    }

    public class A4MethodPassport
    {
        [ScriptTypeAttr(ScriptTypes.MethodType)]
        public string type { get; set; }

        public A4PlanSource plan_source { get; set; }

        /// <summary>
        /// Points to another method by a string proj_id and an int met_id.
        /// </summary>
        public A4ParentMethod parent { get; set; }
    }

    public class A4ParentMethod
    {
        public string proj_id { get; set; }
        
        public int met_id { get; set; }
    }

    public class A4MethodExtra : A4Extra
    {
        public string a31_source { get; set; }
    }

    public class A4MethodComponents
    {
        public A4MethodComponent[] values { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4MethodComponent : IA4MethodComponent
    {
        public string getId()
        {
            return null;
        }

        public A4DetectorInfo detector_info { get; set; }

        public string name { get; set; }

        public string group { get; set; }

        [ScriptTypeAttr(ScriptTypes.ResponseType)]
        public string response { get; set; }

        [ScriptTypeAttr(ScriptTypes.PeakWeightType)]
        public string peak_weight { get; set; }

        public string standard_name { get; set; }

        /// <summary>
        /// is_link is a non-nullable bool, while is_normalize is bool?; unset means false for the
        /// first and null for the second.
        /// </summary>
        public bool is_link { get; set; }

        public A4Concentration concentration { get; set; }

        /// <summary>
        /// Typed as IA4PeakRetention, so any implementation of that interface can be stored.
        /// </summary>
        public IA4PeakRetention retention { get; set; }

        [ScriptTypeAttr(ScriptTypes.IdentificationType)]
        public string identification { get; set; }

        public bool? is_normalize { get; set; }

        /// <summary>
        /// A nullable double, not an int, so fractional values are allowed.
        /// </summary>
        public double? ordinal_number { get; set; }

        public A4MsdIdentifications msd_identifications { get; set; }

        public A4Graduation graduation { get; set; }

        public A4FormulaRef formulaRef { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4MsdIdentifications
    {
        public A4MsdIdentification[] values { get; set; }
        public double? start_time { get; set; }
        public double? end_time { get; set; }
        public A4Extra extra { get; set; }
    }

    /// <summary>
    /// formula0 to formula9 are non-nullable ints, so an unset slot reads 0 and cannot be told
    /// apart from a stored 0.
    /// </summary>
    public class A4FormulaRef
    {
        public int formula0 { get; set; }
        public int formula1 { get; set; }
        public int formula2 { get; set; }
        public int formula3 { get; set; }
        public int formula4 { get; set; }
        public int formula5 { get; set; }
        public int formula6 { get; set; }
        public int formula7 { get; set; }
        public int formula8 { get; set; }
        public int formula9 { get; set; }
    }
    
    public class A4UserFormula
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// data and debugContextDesc are typed object, so their content is decided entirely by
        /// whoever sets them.
        /// </summary>
        public object data { get; set; }
        public object debugContextDesc { get; set; }
    }

    public class A4UserFormulas
    {
        public A4UserFormula[] values { get; set; }
        public A4Extra extra { get; set; }
    }

    public class A4MsdIdentification
    {
        public double? pre_mass { get; set; }

        public double? mass { get; set; }

        public DeltaValue intensity { get; set; }
    }

    /// <summary>
    /// Inherits value and delta from DeltaValue and adds purity, unit, bounds and a multiplier, so
    /// it can be passed wherever a DeltaValue is expected.
    /// </summary>
    public class A4Concentration : DeltaValue
    {
        public double? purity { get; set; }

        public string unit { get; set; }

        public double? min { get; set; }

        public double? max { get; set; }

        public double? multiplier { get; set; }
    }

    /// <summary>
    /// Keeps one shared component list plus levels. Each A4GradLevel41 holds int injection ids and
    /// string component ids, and each injection entry has its own reject flag. By contrast,
    /// A4GradLevel stores a full component set per level.
    /// </summary>
    public class A4MethodGraduation41
    {
        public int? msd_identification_count { get; set; }

        public bool? q3 { get; set; }

        public A4MethodComponents components { get; set; }

        public A4GradLevel41[] levels { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4GradLevel41
    {
        public string id { get; set; }

        public string name { get; set; }

        public A4GradLevel41InjectionInfo[] injectionsInfo { get; set; }

        public A4GradLevel41ComponentInfo[] componentsInfo { get; set; }

        public bool is_reject { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4GradLevel41InjectionInfo
    {
        public int id { get; set; }

        public bool is_reject { get; set; }
    }

    public class A4GradLevel41ComponentInfo
    {
        public string id { get; set; }

        public DeltaValue concentration { get; set; }

    }
}
