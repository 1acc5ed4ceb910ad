/*
 * Maps the project model to the algorithm input. Each Injection becomes an Analyse built from its
 * header fields and its components, converted one by one, and an InjectionList becomes an
 * AnalyseList in the same order. Values pass unchanged, so the NaN defaults of unset
 * concentrations, limits and uncertainty reach the algorithms.
 */
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7
{
    /// <summary>
    /// Turns project injections and their components into the analyses of the GOST 31369 / 31371.7
    /// algorithms.
    /// </summary>
    public static class AnalyseConverter
    {
        public static InjectionInfo ToInfo(Injection injection)
        {
            return new InjectionInfo(injection.Identifier, injection.InjectionTime, injection.ProbeNumber,
                injection.AnalysisNumber, injection.Analyst, injection.Sample, injection.SamplingPlace,
                injection.SamplingTime, injection.Volume, injection.IsCalibration, injection.CalGroup);
        }

        public static AnalyseComponent ToComponent(Injection.Component cmp)
        {
            // Only these fields cross over. Area, Height, ResponseType, the peak window, the
            // detector and the standard stay in the project model.
            return new AnalyseComponent(cmp.Name, cmp.Group, cmp.Concentration, cmp.ConcentrationPredefined,
                cmp.ConcentrationMinimum, cmp.ConcentrationMaximum, cmp.Function, cmp.FunctionFactors,
                cmp.Uncertainty, cmp.Response, cmp.Detection);
        }

        public static Analyse ToAnalyse(Injection injection)
        {
            return new Analyse(ToInfo(injection), injection.Components.ConvertAll(ToComponent));
        }

        public static AnalyseList ToAnalyseList(InjectionList injections)
        {
            return new AnalyseList(injections.ConvertAll(ToAnalyse));
        }
    }
}
