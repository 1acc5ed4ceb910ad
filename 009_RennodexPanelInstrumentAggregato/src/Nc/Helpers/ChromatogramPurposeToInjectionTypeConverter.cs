/*
 * Maps a chromatogram purpose to an injection type string. Analysis, Calibration, Baseline and
 * Idle become their lowercase enum names, e.g. "calibration"; Reference becomes "control"; any
 * other value throws ArgumentOutOfRangeException.
 */
using System;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    public static class ChromatogramPurposeToInjectionTypeConverter
    {
        public static string ToInjectionType(this AnalysisChromatogramPurpose purpose)
        {
            switch (purpose)
            {
                case AnalysisChromatogramPurpose.Analysis:
                case AnalysisChromatogramPurpose.Calibration:
                case AnalysisChromatogramPurpose.Baseline:
                case AnalysisChromatogramPurpose.Idle:
                    return purpose.ToString().ToLower();
                case AnalysisChromatogramPurpose.Reference :
                    return "control";
                default:
                    throw new ArgumentOutOfRangeException("purpose", purpose, null);
            }
        }
    }
}
