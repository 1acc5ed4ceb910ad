using System.Collections.Generic;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.Combine.Calculations
{
    // The data classes of the "_1" GOST 34723-2021 calculation: the classes of Gost34723_2021ext with what the "_1"
    // variant adds.

    public class PeakObject_1 : PeakObject
    {
        public double CmidMercAll { get; set; }
        public double CommonSulfarAll { get; set; }
        public Samples SamplesData { get; set; }
    }

    public class GradKoeffsWrapper_1
    {
        public string Name { get; set; }
        public bool DetectorsAreNotEqual { get; set; }
        public bool DetectorsAreAllLinear { get; set; }
        public List<string> Equation { get; set; }
        public List<double> Koeffs { get; set; }
        public List<GradKoeffsValuesWrapper_1> Values { get; set; }
    }

    public class GradKoeffsValuesWrapper_1 : GradKoeffsValuesWrapper
    {
    }

    public class PeakWrapper2_1
    {
        public string Name { get; set; }
        public bool NeedShow { get; set; }
        public bool InHandBook { get; set; }
        public List<string> ConcLessList { get; set; }
        public List<PeakWrapper2Values_1> Values { get; set; }
    }

    public class PeakWrapper2Values_1 : PeakWrapper2Values
    {
    }

    public class ReportPeaksWrapper_1
    {
        public string Name { get; set; }
        public bool NeedShow { get; set; }
        public bool InHandBook { get; set; }
        public List<ReportPeaksWrapperInside_1> Values { get; set; }
    }

    public class ReportPeaksWrapperInside_1 : ReportPeaksWrapperInside
    {
    }

    public class PeakSignalNoiseWrapper_1 : PeakSignalNoiseWrapper
    {
    }

    public class ChrSignalNoiseWrapper_1 : ChrSignalNoiseWrapper
    {
    }

    public class PeakGradRelation_1 : PeakGradRelation
    {
    }

    public class GostP53367Settings_1 : GostP53367Settings
    {
    }

    /// <summary>A channel of a chromatogram with the names of the peaks found on it and its signal.</summary>
    public class ChannelsPeaks_1
    {
        /// <summary>Detector (channel) name.</summary>
        public string Channel { get; set; }
        public List<string> Peaks { get; set; }
        public Samples SamplesData { get; set; }
    }

    /// <summary>The calibration functions of one chromatogram, for comparing gradations between chromatograms.</summary>
    public class GradCheckMain
    {
        public int Chrom { get; set; }
        public List<GradCheckComponents> GradCheckComponents { get; set; }
    }

    public class GradCheckComponents
    {
        public string Name { get; set; }
        public PolynomialCalibrationFunction Function { get; set; }
        public List<double> Coeffs { get; set; }
    }

    /// <summary>Straight line y = K·x + B.</summary>
    public class PointD_1 : PointD
    {
        /// <summary>Least-squares line through the points (x[i], y[i]).</summary>
        public new static PointD_1 CalcLinear(List<double> x, List<double> y)
        {
            var line = PointD.CalcLinear(x, y);
            return new PointD_1 { K = line.K, B = line.B };
        }
    }
}
