/*
 * Checks the two calculation variants, Gost34723_2021ext and Gost34723_2021_1ext, on inputs built
 * inline. It covers a log–log regression of response on C·q, the variant-1 linear factor, the
 * resolution of two touching peaks found from the raw signal, and the choice of a sample volume by
 * run number and date. Each result is compared with values worked out in the comments.
 */
using System;
using System.Collections.Generic;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Xunit;
using ChromatogramModel = Rennodex.Chromatogram.Model.Chromatogram;

namespace Rennodex.Tests.Analytic31
{
    public class Gost34723Tests
    {
        [Fact]
        public void Regression_LogLogFitOfLevelAverages()
        {
            // Levels C·q = 1, 2, 4 with A = 3·(C·q)^2 (two runs at level 2): lg A = lg 3 + 2·lg(C·q).
            var grad = new GradKoeffsWrapper
            {
                Name = "сероводород", Equation = new List<string>(), Koeffs = new List<double>(),
                Values = new List<GradKoeffsValuesWrapper>
                {
                    new GradKoeffsValuesWrapper { Conc = 1, Vol = 1, Resp = 3 },
                    new GradKoeffsValuesWrapper { Conc = 2, Vol = 1, Resp = 11 },
                    new GradKoeffsValuesWrapper { Conc = 2, Vol = 1, Resp = 13 },
                    new GradKoeffsValuesWrapper { Conc = 2, Vol = 2, Resp = 48 }
                }
            };
            var names = new List<string>();

            // Averaging level 2 first gives 12 = 3·4, so the points (0, lg 3), (lg 2, lg 12) and
            // (lg 4, lg 48) lie exactly on the line. Fitting 11 and 13 separately would not give
            // exactly 2, since lg 11 + lg 13 ≠ 2·lg 12.
            Gost34723_2021ext.CalcRegressionCoefficients(new GostP53367Settings { Round = "F3" }, new List<GradKoeffsWrapper> { grad },
                new List<ChromatogramModel>(), new List<PeakWrapper>(), new List<PeakWrapper>(), ref names, false);

            // Koeffs[0] is the intercept lg 3 and Koeffs[1] is the slope.
            Assert.Equal(Math.Log10(3), grad.Koeffs[0], 9);
            Assert.Equal(2, grad.Koeffs[1], 9);
            Assert.Equal(2, grad.Equation.Count);
        }

        [Fact]
        public void Variant1_LinearFactor_AverageOfCqOverA_NaNWithoutPoints()
        {
            // The third point has C = 0 and is left out of the average.
            var grad = new GradKoeffsWrapper_1
            {
                Name = "COS", Equation = new List<string>(), Koeffs = new List<double>(),
                Values = new List<GradKoeffsValuesWrapper_1>
                {
                    new GradKoeffsValuesWrapper_1 { Conc = 2, Vol = 1, Resp = 4 },
                    new GradKoeffsValuesWrapper_1 { Conc = 3, Vol = 2, Resp = 10 },
                    new GradKoeffsValuesWrapper_1 { Conc = 0, Vol = 1, Resp = 7 }
                }
            };
            // Its only point has both C and A equal to 0, so no point is usable.
            var empty = new GradKoeffsWrapper_1
            {
                Name = "CS2", Equation = new List<string>(), Koeffs = new List<double>(),
                Values = new List<GradKoeffsValuesWrapper_1> { new GradKoeffsValuesWrapper_1 { Conc = 0, Vol = 1, Resp = 0 } }
            };
            var names = new List<string>();

            Gost34723_2021_1ext.CalcRegressionCoefficients(new GostP53367Settings_1 { Round = "F3" }, new List<GradKoeffsWrapper_1> { grad, empty },
                new List<ChromatogramModel>(), new List<PeakWrapper>(), new List<PeakWrapper>(), ref names, true);

            // K = mean(C·V/A) over points with C and A nonzero: (2/4 + 6/10) / 2.
            Assert.Equal((0.5 + 0.6) / 2, grad.Koeffs[0], 12);
            // No usable point: the factor stays NaN and the equation is shown as "-".
            Assert.True(double.IsNaN(empty.Koeffs[0]));
            Assert.Equal("-", empty.Equation[0]);
        }

        [Fact]
        public void Resolution_TouchingPeaksMergedAboveHalfHeight_UseWidthAt0882OfHeight()
        {
            // One sample a minute, baseline 0: A tops at 10 min (100), falls to a valley of 70 at 15 min where
            // B begins; B tops at 20 min (100) and ends at 30 min. The valley is above 0.607 of both heights.
            var data = new Doubles();
            // Values are 0..100 in steps of 10 up to minute 10, then fall 6 a minute to 70 at
            // minute 15, rise 6 a minute to 100 at 20, and fall 10 a minute to 0 at 30.
            for (var i = 0; i <= 30; i++)
                data.Add(i <= 10 ? 10 * i : i <= 15 ? 100 - 6 * (i - 10) : i <= 20 ? 70 + 6 * (i - 15) : 100 - 10 * (i - 20));
            // A frequency of 1/60 gives one sample every 60 s, so the sample index equals the
            // minute.
            var samples = new Samples { Frequency = 1.0 / 60, Data = data };
            // Every peak has a height and top response of 100 on detector FPD, with begin, top and
            // end in minutes as in the signal.
            PeakWrapper Peak(string name, int run, double begin, double top, double end) => new PeakWrapper
            {
                Name = name, ChromId = run.ToString(), ChromNumber = run, Detector = "FPD", Height = 100,
                Points = new PeakPoints
                {
                    Begin = new TimeResponse { Time = begin }, Top = new TimeResponse { Time = top, Response = 100 },
                    End = new TimeResponse { Time = end }
                }
            };
            // The same pair appears in runs 1 and 2, and both runs read the one signal.
            var peaks = new List<PeakWrapper> { Peak("A", 1, 0, 10, 15), Peak("B", 1, 15, 20, 30), Peak("A", 2, 0, 10, 15), Peak("B", 2, 15, 20, 30) };

            // Variant 1 gets the signal as a channel named FPD, the peaks' detector; the other
            // variant gets the samples directly.
            var variant1 = Gost34723_2021_1ext.CreateWrappersAndFindResolution(peaks, new List<Channel> { new Channel { Name = "FPD", Samples = samples } });
            var variant = Gost34723_2021ext.CreateWrappersAndFindResolution(peaks, samples);

            // R = 0.5·(20 − 10)/(wA + wB), widths at 0.882 of the height: 2 min each.
            Assert.Equal(1.25, variant1[0].Resolution, 9);
            // Both variants are expected to give the same resolution at index 0.
            Assert.Equal(1.25, variant[0].Resolution, 9);
        }

        [Fact]
        public void SampleVolume_TakenFromTheRunWithSameNumberAndDate()
        {
            // Two runs numbered 1 on different days; the peak belongs to the second one (1 ml).
            var other = new ChromatogramModel { Number = 1, AnalyseDate = new DateTime(2024, 5, 6, 7, 8, 9) };
            other.Sample.Volume = new DeltaValue(0.5);
            var own = new ChromatogramModel { Number = 1, AnalyseDate = new DateTime(2024, 5, 7, 7, 8, 9) };
            own.Sample.Volume = new DeltaValue(1.0);
            // The peak names run 1 and carries own's date, so only own matches both the number and
            // the date.
            var peak = new PeakWrapper { Name = "сероводород", ChromNumber = 1, ChromDate = own.AnalyseDate };

            // The volume is stored as an extra under Id + "Volume"; NaN is the default read back
            // when it is missing.
            Gost34723_2021ext.GetAdditionalExtrasExpressions(new List<PeakWrapper> { peak }, new List<ChromatogramModel> { own, other });

            Assert.Equal(1.0, peak.Extras.GetExtraValue(Gost34723_2021ext.Id + "Volume", double.NaN));
        }
    }
}
