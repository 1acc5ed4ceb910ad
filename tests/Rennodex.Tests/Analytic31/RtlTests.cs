/*
 * Checks that the only default group of RtlExtension, named "Calc", joins the project
 * chromatograms it lists into one ChromatogramPackage, in the group's order, and skips ids that
 * match nothing. The first listed chromatogram becomes the package's main one. The same package
 * serves as both Result and ReportResult.
 */
using System.Collections.Generic;
using Rennodex.Analytic31.Calculation;
using Rennodex.Analytic31.RTL;
using Rennodex.Chromatogram.Model;
using Xunit;
using ChromatogramModel = Rennodex.Chromatogram.Model.Chromatogram;

namespace Rennodex.Tests.Analytic31
{
    public class RtlTests
    {
        [Fact]
        public void Calculate_GroupChromatogramsJoinedIntoOnePackage_InGroupOrder()
        {
            var a = new ChromatogramModel { Number = 1 };
            var b = new ChromatogramModel { Number = 2 };
            var c = new ChromatogramModel { Number = 3 };
            var rtl = new RtlExtension();
            var group = Assert.Single(rtl.Settings.GroupsInfo);
            Assert.Equal("Calc", group.Name);
            // c, then a; "missing" names no chromatogram of the project, b is not chosen.
            group.ChromatogramIds.AddRange(new[] { c.Id, "missing", a.Id });

            // b is in the project but not in the group, so it must not reach the package.
            rtl.Calculate(new CalculationObject { Chromatograms = new List<ChromatogramModel> { a, b, c } });

            var package = Assert.IsType<ChromatogramPackage>(rtl.Result);
            Assert.Same(package, rtl.ReportResult);
            Assert.Same(c, package.Chromatogram);
            Assert.Equal(new[] { c, a }, package.AllChromatograms);
        }
    }
}
