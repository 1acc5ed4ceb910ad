/*
 * Builds a synthetic calibration run and three analysis runs of a five-component gas, then wraps
 * their peaks. It lets the calibration peaks decide the method, and that method picks which pair
 * of calibration and concentration steps runs. The uncertainty step runs last, for either method.
 * It then prints the first analysis run's averaged composition with its uncertainties, its sum and
 * any notes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Reference;
using Rennodex.ReportHelper;

namespace Rennodex.Analytic31.Example
{
    /// <summary>
    /// The data system's part for one combined calculation: it builds the CombineData from a
    /// chromatogram package (a calibration run and analysis runs of natural gas), hands the module
    /// the peaks and calls the GOST 31371.7-2020 steps in the order the module sets out:
    /// calibration factors, concentrations with the sum check, uncertainties.
    /// </summary>
    internal static class Program
    {
        // Component, its formula, certified concentration in the standard (% mol), response per % mol.
        private static readonly (string Name, string Formula, double Standard, double Response)[] Components =
        {
            ("метан", "CH4", 92.0, 10.0),
            ("этан", "C2H6", 4.0, 18.0),
            ("пропан", "C3H8", 1.5, 25.0),
            ("диоксид углерода", "CO2", 1.0, 12.0),
            ("азот", "N2", 1.5, 8.0)
        };

        // Composition of the analysed gas in each analysis run (% mol).
        private static readonly double[][] Analyses =
        {
            new[] { 94.02, 3.01, 0.98, 0.50, 1.49 },
            new[] { 93.96, 3.03, 1.00, 0.51, 1.50 },
            new[] { 94.05, 2.99, 0.99, 0.49, 1.48 }
        };

        private static int Main()
        {
            // Gives every number printed here, and any formatted with the current culture, a
            // period as the decimal separator whatever the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            // Number 1; each component sits at its certified concentration, and only this run
            // carries standard concentrations.
            var calibration = MakeChromatogram(1, ChromatogramPurpose.Calibration,
                Components.Select(c => c.Standard).ToArray(), true);
            // The analysis runs get numbers 2, 3 and 4 in the order of Analyses.
            var analyses = Analyses.Select((a, i) => MakeChromatogram(i + 2, ChromatogramPurpose.Single, a, false)).ToList();

            // The first analysis run becomes the package's main chromatogram, and the printed
            // table is filtered to its peaks.
            var package = new ChromatogramPackage { Chromatogram = analyses[0] };
            foreach (var chromatogram in analyses.Skip(1)) package.AddChromatogram(chromatogram);
            package.AddChromatogram(calibration);

            var data = new CombineData { Package = package, Reference = MakeReference() };
            // The control and linearity lists are given as empty lists, not null.
            var provider = new Gost31371DataProvider
            {
                AllCalibratedPeaks = Wrap(calibration),
                AllPeaks = analyses.SelectMany(Wrap).ToList(),
                AllControlPeaks = new List<PeakWrapper>(),
                AllCheckLinearityPeaks = new List<PeakWrapper>(),
                IsCalcMethodAuto = true,
                Round = "F3"
            };
            Gost31371_7_2020ext.UncertOutOfRange = "NaN";

            // The method is chosen from the calibration peaks alone, before any calibration is
            // done.
            provider.Method = Gost31371_7_2020ext.GetMethod(provider.AllCalibratedPeaks);
            if (provider.Method == Gost31371Method.V)
            {
                // Method V returns its calibrations, and the concentration step takes them
                // directly. The other branch instead passes the calibration chromatogram and the
                // provider.
                var calibrations = Gost31371_7_2020ext.GetCalibratedPeaksMethodV(data, provider.AllCalibratedPeaks);
                Gost31371_7_2020ext.CalcConcentrationMethodV(data, provider.AllPeaks, calibrations);
            }
            else
            {
                Gost31371_7_2020ext.GetCalibratedPeaksMethodAorB(data, new List<Chromatogram.Model.Chromatogram> { calibration }, provider);
                Gost31371_7_2020ext.CalcConcentrationMethodAorB(data, provider, false);
            }
            Gost31371_7_2020ext.CalcUncertainty(data, provider, false);

            Console.WriteLine("GOST 31371.7-2020, method {0}; {1} analysis runs, calibration by {2}",
                provider.Method, analyses.Count, calibration.Name);
            Console.WriteLine("{0,-18} {1,10} {2,10} {3,8}", "Component", "x, % mol", "U, % mol", "Method");
            foreach (var peak in provider.AllPeaks.Where(p => p.ChromId == package.Chromatogram.Id))
            {
                var rounded = new DeltaValueRounded(peak.Conc2.Value, peak.Conc2.Delta, 2);
                // Reads the method recorded for the peak, keyed by the module Id plus the Method
                // key. It is empty when the peak has none.
                var method = peak.Extras.GetExtraValue(Gost31371_7_2020ext.Id + Gost31371_7_2020ext.Method, "");
                Console.WriteLine("{0,-18} {1,10} {2,10} {3,8}", peak.Name, rounded.ValueString,
                    rounded.Delta.ToString(CultureInfo.InvariantCulture), method);
            }
            // Every row of Analyses sums to 100.00 % mol, so this line shows how far the
            // calculated average departs from the input.
            Console.WriteLine("Sum of the averaged composition: {0:F3} % mol",
                provider.AllPeaks.Where(p => p.ChromId == package.Chromatogram.Id).Sum(p => p.Conc2.Value));
            foreach (var note in data.Notes)
                Console.WriteLine("Note {0} {1}: {2}", note.Type, note.Key, string.Join(", ", note.Items));
            return 0;
        }

        /// <summary>
        /// Area is concentration times response per % mol. For methane that gives 92.0 × 10.0 = 920
        /// in the standard and 94.02 × 10.0 = 940.2 in the first analysis. Retention times 1 to 5
        /// follow the order of Components.
        /// </summary>
        private static Chromatogram.Model.Chromatogram MakeChromatogram(int number, ChromatogramPurpose purpose, double[] concs, bool isStandard)
        {
            var chromatogram = new Chromatogram.Model.Chromatogram
            {
                Number = number,
                Name = (isStandard ? "standard #" : "analysis #") + number,
                Purpose = purpose
            };
            // PeakWrapper's constructor reads this through Sample.Volume.Value as the injected
            // volume.
            chromatogram.Sample.Volume = new DeltaValue(1.0);
            // A single channel; its name becomes each wrapped peak's Detector.
            var channel = new Channel { Name = "TCD" };
            chromatogram.Channels.Add(channel);
            for (var i = 0; i < Components.Length; i++)
            {
                var peak = new Peak { Name = Components[i].Name };
                peak.Retention.Time.Value = i + 1;
                peak.Calculation.Area = concs[i] * Components[i].Response;
                // The second argument is 0.01 times the certified value, for example 0.92 for
                // methane.
                if (isStandard) peak.Concentration = new PeakConcentration(Components[i].Standard, 0.01 * Components[i].Standard);
                channel.Peaks.Add(peak);
            }
            return chromatogram;
        }

        /// <summary>
        /// Uses only the first channel, the only one MakeChromatogram adds. A peak whose name is
        /// not in Components would make First throw.
        /// </summary>
        private static List<PeakWrapper> Wrap(Chromatogram.Model.Chromatogram chromatogram)
        {
            // Each peak gets the formula of its component, as the data system takes it from the reference.
            var channel = chromatogram.Channels[0];
            return channel.Peaks.Select(p => new PeakWrapper(chromatogram, channel, p)
            {
                ChemFormula = new ChemFormulaInfo(Components.First(c => c.Name == p.Name).Formula)
            }).ToList();
        }

        /// <summary>
        /// Builds one reference component per entry of Components, listed under both its name and
        /// its formula.
        /// </summary>
        private static ReferencePackage MakeReference()
        {
            var reference = new ReferencePackage();
            foreach (var c in Components)
                reference.Components.Add(new ReferenceComponent { Names = { c.Name, c.Formula } });
            return reference;
        }
    }
}
