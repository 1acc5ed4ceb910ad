using System.Globalization;

namespace Rennodex.A4MSD.ChannelBuilder.RangeClasses
{
    /// <summary>
    /// Mass range [Start, End], m/z; shown as "Start-End".
    /// </summary>
    public class Range
    {
        public Range()
        {
        }

        public Range(double start, double end)
        {
            Start = start;
            End = end;
        }

        public double Start { get; set; }

        public double End { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", Start, End);
        }
    }

    /// <summary>
    /// The whole mass scale (full ion current): no bounds, shown as "∞".
    /// </summary>
    public class MassRange : Range
    {
        public MassRange()
            : base(double.NegativeInfinity, double.PositiveInfinity)
        {
        }

        public override string ToString()
        {
            return "∞";
        }
    }

    /// <summary>
    /// One mass with the ±0.5 m/z window a SIM scan records around it; shown as the mass.
    /// </summary>
    public class SingleMass : Range
    {
        public const double HalfWidth = 0.5;

        public SingleMass(double mass)
            : base(mass - HalfWidth, mass + HalfWidth)
        {
            Mass = mass;
        }

        public double Mass { get; private set; }

        public override string ToString()
        {
            return Mass.ToString(CultureInfo.InvariantCulture);
        }
    }
}
