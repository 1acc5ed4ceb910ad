/*
 * Checks a calibration against exactly three analyses. Calculate sets the reference conditions
 * from Options, optionally merges component groups in both the analyses and the calibration, then
 * pairs each token's per-analysis entries with its calibration entry. IsAcceptable needs Calculate
 * to have run first, since Calculate creates Components.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public sealed class CalculationGraduationControl
    {
        public CalculationOptions Options { get; set; }
        public AnalyseList Analyses { get; set; }
        public Calibration Calibration { get; set; }
        public List<ComponentGraduation> Components { get; private set; }

        public void Calculate()
        {
            Components = new List<ComponentGraduation>(); 
            Reference.ChangeConditions(Options);
            if (Analyses.Count != 3)
            {
                throw new AlgorithmException("Расчет градуировки выполняется только по 3 хроматограммам.");
            }
            if (Options.DoGroupSummation)
            {
                Analyses.MergeComponentGroups();
                Calibration.MergeComponentGroups();
            }
            AnalyseComponentMatrix acmf = new AnalyseComponentMatrix(Analyses);
            foreach (string token in acmf.Keys)
            {
                AnalyseComponent[] acl = acmf[token];
                // Rows can hold null entries; the first non-null entry supplies both the
                // calibration match and the identity.
                AnalyseComponent ac = Array.Find(acl, (AnalyseComponent c) => { return c != null; });
                CalibrationComponent cl = Calibration.Components.Find(ac, true);
                Components.Add(new ComponentGraduation(token, acl, cl, ac.Identity));
            }
        }

        public bool IsAcceptable()
        {
            // Components marked Unguided pass without their own check.
            return Components.TrueForAll((ComponentGraduation c) => { return c.Unguided || c.IsAcceptable(); });
        }
    }
}
