/*
 * Runs the ISO 6974 calculation plugin in batch mode on an in-memory project and reads the molar
 * mass back from its XML report. It also checks the Grubbs single-outlier test against a critical
 * value, the weighted mean of undetected sums, the error when runs disagree on components, and the
 * conversion from molar to mass fractions. Several tests call AlgorithmsTests.Options only to
 * initialize the process-wide Reference, which is why this class shares its collection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;
using Rennodex.NaturalGas.Ejection;
using Rennodex.NaturalGas.Example;
using Rennodex.Stubs.ProtectionDevice;
using Xunit;
using Gost = Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.Tests.Net48.NaturalGas
{
    /// <summary>
    /// 016: the ISO 6974 calculation plugin in batch mode, and the Grubbs outlier checks.
    /// </summary>
    [Collection("NaturalGas")]
    public class Gost31371P1_2Tests
    {
        [Fact]
        public void Plugin_BatchRunWritesMolarMassOfMeanComposition()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ng-tests-016")).FullName;
            string references = Path.Combine(dir, "references.igc");
            ReferenceData.Write(references);
            var project = new Project();
            // The two injections, "a" and "b", are 20 minutes apart; the batch options start at
            // "a" and take two, so both are averaged.
            project.Add("a", new DateTime(2026, 1, 1, 10, 0, 0), "Метан", 95.0, "Этан", 3.0, "Азот", 2.0);
            project.Add("b", new DateTime(2026, 1, 1, 10, 20, 0), "Метан", 94.0, "Этан", 4.0, "Азот", 2.0);
            var presets = new Presets();
            var sdta = new CalculationSetupData
            {
                ProtectionDevice = new NoProtectionKey(),
                ProjectAccessManager = new ProjectAccessManager(project),
                PresetProvider = presets,
                BatchOptions = new BatchOptions { ProjectPath = Path.Combine(dir, "project.gdb"), InjectionIdentifier = "a", InjectionCount = 2 },
            };
            // The preset is added after sdta exists because its constructor takes the setup data;
            // it must be in the provider before SetupCalculation runs.
            presets.Add(new CalculationPreset71P1_2(sdta) { ReferenceSetPath = references });
            var plugin = new DynamicCalculation71P1_2();

            Assert.True(plugin.SetupCalculation(sdta));
            // StartCalculation is only meaningful after a successful SetupCalculation, and the run
            // fills SetupResult with the path of the XML report.
            Assert.True(plugin.StartCalculation(sdta));

            var report = new DataSet();
            report.ReadXml(sdta.SetupResult.ReportPathXml);
            var row = report.Tables["Свойства газа"].Rows.Cast<DataRow>().First(r => (string)r[0] == "Молярная масса, г/моль");
            // The mean composition is methane 94.5, ethane 3.5 and nitrogen 2.0, hence the
            // fractions 0.945, 0.035 and 0.02.
            Assert.Equal(0.945 * 16.043 + 0.035 * 30.070 + 0.02 * 28.0135, (double)row[1], 9);
        }

        [Fact]
        public void Grubbs1_RejectsTheFarExtremeAboveTheCriticalValue()
        {
            var options = AlgorithmsTests.Options();
            // The critical values are loaded from the same reference file as Reference, and they
            // must be initialized before the check runs.
            KritValues.Initialize(new CalculationPreset71P1_2((CalculationSetupData)null) { ReferenceSetPath = options.ReferenceSetPath });
            var check = new Grubs1EjectionCheck();
            check.SetupCalculation(new EjectionSetupData { ReportRoundLength = 4 });
            double[] values = { 10.0, 10.1, 10.2, 10.1, 13.0 };

            int[] ejects;
            double fact, krit;
            int result = check.StartCalculation(values, out ejects, out fact, out krit);

            double mean = values.Average();
            // For these values the mean is 10.68 and s ≈ 1.2988, so G = 2.32 / 1.2988 ≈ 1.786
            // after rounding to three places.
            double s = Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Length - 1));
            Assert.Equal(Math.Round((13.0 - mean) / s, 3), fact, 9);
            Assert.Equal(1.715, krit, 9); // ISO 5725-2, n = 5, 95 %
            Assert.Equal(2, result);
            // 1.786 is above the critical 1.715, so the value 13.0 at index 4 is rejected and
            // result code 2 is returned.
            Assert.Equal(new[] { 4 }, ejects);
        }

        [Fact]
        public void UndetectedSum_IsTheWeightedMeanOfTheRuns()
        {
            AlgorithmsTests.Options();
            var analyses = new AnalyseList12();
            foreach (double c in new[] { 1.0, 2.0 })
            {
                var a = new Analyse12(null);
                a.Components.Add(new AnalyseComponent12("Азот", "", c, double.NaN, double.NaN, double.NaN, 0, new double[0], new string[0],
                    1.0, 0, Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.IdentityMethod.Undetected));
                analyses.Add(a);
            }

            // equal weights 1/u² = 1: (1 + 2) / 2
            Assert.Equal(1.5, AnalyseOperations12.AverageUndetectSumForEqually(new AnalyseComponentMatrix12(analyses)), 12);
        }

        [Fact]
        public void MiddleAnalyse_ComponentMissingFromOneRun_IsReportedByName()
        {
            AlgorithmsTests.Options();
            var analyses = new AnalyseList12();
            foreach (string[] names in new[] { new[] { "Метан", "Этан" }, new[] { "Метан" } })
            {
                var a = new Analyse12(null);
                foreach (string name in names)
                    a.Components.Add(new AnalyseComponent12(name, "", 50.0, double.NaN, double.NaN, double.NaN, 0, new double[0], new string[0],
                        1.0, 0, Gost.IdentityMethod.Usual));
                analyses.Add(a);
            }

            // The second run lacks ethane, and building the middle analysis throws
            // AlgorithmException with the missing component's name in its message.
            Assert.Contains("Этан", Assert.Throws<Gost.AlgorithmException>(() => analyses.ToMiddleAnalyse()).Message);
        }

        [Fact]
        public void ChangeAmountPartType_MolarToMassWeighsByMolarMass()
        {
            AlgorithmsTests.Options();
            var a = new Analyse12(null);
            foreach (string name in new[] { "Метан", "Этан" })
                a.Components.Add(new AnalyseComponent12(name, "", 50.0, double.NaN, double.NaN, double.NaN, 0, new double[0], new string[0],
                    1.0, 0, Gost.IdentityMethod.Usual));

            AnalyseOperations12.ChangeAmountPartType(a, Gost.PartType.Molar, Gost.PartType.Mass);

            // With equal molar shares, each mass share is proportional to its molar mass: 16.043 /
            // 46.113 × 100 ≈ 34.79 % for methane.
            Assert.Equal(100 * 16.043 / (16.043 + 30.070), a.Components[0].Concentration, 9);
        }
    }
}
