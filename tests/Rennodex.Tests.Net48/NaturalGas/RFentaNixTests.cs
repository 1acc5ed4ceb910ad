using System;
using System.IO;
using System.Linq;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.Calculations.RFentaNix;
using Rennodex.NaturalGas.Example;
using Xunit;

namespace Rennodex.Tests.Net48.NaturalGas
{
    /// <summary>
    /// 109: the R Gazprom 5.9 calculation, called behind the plugin's key check.
    /// </summary>
    [Collection("NaturalGas")]
    public class RFentaNixTests
    {
        [Fact]
        public void Calculation_Iso6976MolarMassOfNormalisedMeanComposition()
        {
            string references = Path.Combine(Path.GetTempPath(), "ng-tests-109-references.igc");
            ReferenceData.Write(references);
            var project = new Project();
            project.Add("a", new DateTime(2026, 1, 1, 10, 0, 0), "Метан", 95.0, "Этан", 3.0, "Азот", 1.0);
            project.Add("b", new DateTime(2026, 1, 1, 10, 20, 0), "Метан", 96.0, "Этан", 2.0, "Азот", 1.0);
            InjectionList injections = project.GetInjections();
            var settings = new PluginFentaNixSettings((CalculationSetupData)null) { ReferenceSetPath = references };
            var data = new CalculationData { InjectionsFull = injections, InjectionsUsed = new InjectionList(injections), Options = settings };

            RFentaNix.RFentaNixDictionary.Update(references);
            var calc = new RFentaNixCalculation(data);

            // each run normalised to 100 %, then averaged: CH4 (95/99 + 96/99)/2 ...
            double ch4 = (95 / 99.0 + 96 / 99.0) / 2, c2h6 = (3 / 99.0 + 2 / 99.0) / 2, n2 = 1 / 99.0;
            Assert.Equal(ch4 * 16.043 + c2h6 * 30.070 + n2 * 28.0135, calc.Iso6976.GasProps.MolarMass, 9);
        }

        [Fact]
        public void Dictionary_CarbonylSulphideFoundByFormula()
        {
            Assert.Equal("Карбонилсульфид", RFentaNix.RFentaNixDictionary["COS"].Name);
        }

        [Fact]
        public void GradCheckComponents_RunsOfOneSubstanceJoinOneEntry()
        {
            var runs = Enumerable.Range(1, 3).Select(i => new Injection.Component { Name = "Этан", ConcentrationPredefined = 3.0, Response = 1000.0 * i, DetectorInfo = new Injection.DetectorInfo() });
            Assert.Equal(3, new RFentaNixGradCheckComponents(runs).Single().Count);
        }
    }
}
