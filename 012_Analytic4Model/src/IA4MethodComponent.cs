/*
 * Describes one component of a method. Three string properties carry ScriptTypeAttr, so
 * TypeToString names them ResponseType, PeakWeightType and IdentificationType rather than string,
 * and GetValues supplies their allowed strings. retention is typed by the IA4PeakRetention
 * interface, which GetTypeForConstructor maps to A4PeakRetention.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    /// <summary>
    /// Компонент метода обработки инжекции
    /// </summary>
    public interface IA4MethodComponent
    {
        string getId();

        A4DetectorInfo detector_info { get; }

        string name { get; }
        string group { get; }
        [ScriptTypeAttr(ScriptTypes.ResponseType)]
        string response { get; }

        [ScriptTypeAttr(ScriptTypes.PeakWeightType)]
        string peak_weight { get; }


        string standard_name { get; }
        bool is_link { get; }
        A4Concentration concentration { get; }

        IA4PeakRetention retention { get; }

        [ScriptTypeAttr(ScriptTypes.IdentificationType)]
        string identification { get; }

        bool? is_normalize { get; }

        double? ordinal_number { get; }


        A4MsdIdentifications msd_identifications { get; set; }
        A4Graduation graduation { get; }

        A4FormulaRef formulaRef { get; }

        A4Extra extra { get; }
         
    }
}
