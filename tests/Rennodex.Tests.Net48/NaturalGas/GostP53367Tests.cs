using System;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations.GOST_P_53367_2009;
using Rennodex.NaturalGas.Example;
using Xunit;

namespace Rennodex.Tests.Net48.NaturalGas
{
    /// <summary>
    /// 018: the GOST R 53367 sulfur check, called behind the plugin's key check.
    /// </summary>
    [Collection("NaturalGas")]
    public class GostP53367Tests
    {
        [Fact]
        public void Check_SulfurMassConcentrationOfComponents()
        {
            var project = new Project();
            project.Add("a", new DateTime(2026, 1, 1, 10, 0, 0), "Сероводород", 10.0, "Метилмеркаптан", 4.0);
            project.Add("b", new DateTime(2026, 1, 1, 10, 20, 0), "Сероводород", 12.0, "Метилмеркаптан", 6.0);
            InjectionList injections = project.GetInjections();
            foreach (Injection injection in injections)
                foreach (Injection.Component c in injection.Components)
                    c.ConcentrationPredefined = c.Concentration; // measured against a standard sample

            var check = new CheckP53367(injections, injections, new Gost_P53367_Settings((Rennodex.NaturalGas.Calculations.CalculationSetupData)null));

            // S = Σ mean(C)·32.07/M, M of the standard's table (H2S 34.08, CH3SH 48.11)
            Assert.Equal(11.0 * 32.07 / 34.08 + 5.0 * 32.07 / 48.11, check.S.C, 9);
            Assert.Equal(5.0 * 32.07 / 48.11, check.SMerkaptan.C, 9);
        }
    }
}
