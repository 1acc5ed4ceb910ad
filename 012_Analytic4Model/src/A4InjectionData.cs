/*
 * The full record of one injection: who ran it, with which method, its passport, channels, peaks,
 * found and calculated components, panel and MSD data, formula results and extra source details.
 * dmd_data is dynamic, while need_recalc is a plain bool that defaults to false.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4InjectionData : IA4InjectionData
    {
        public int? id { get; set; }

        public string user_id { get; set; }

        /// <summary>
        /// NullAttr comes from the CodeGenerator namespace; like any attribute it does not change
        /// how the property behaves at run time.
        /// </summary>
        [NullAttr]
        public A4MethodInfo method { get; set; }
        
        [ScriptTypeAttr(ScriptTypes.Date)]
        public string date { get; set; }

        public A4Passport passport { get; set; }

        public A4Channels channels { get; set; }

        public A4Peaks peaks { get; set; }

        public A4Components components { get; set; }

        public A4CalcComponents calc_components { get; set; }

        public bool? recording { get; set; }

        public A4PanelInfo panel_info { get; set; }

        public A4MSData msd_data { get; set; }

        public MSDPanelComponents msdq3 { get; set; }

        public A4UserFormulaResults formulaResults { get; set; }

        public dynamic dmd_data { get; set; }
        
        public bool need_recalc { get; set; }

        public A4InjectionExtra extra { get; set; }
    }
}
