namespace Rennodex.Panel.PM2.Model
{
    /// <summary>
    /// Carrier gas through a capillary column (CGS units: cm, K, dyn/cm2, poise): laminar compressible
    /// flow (Poiseuille) between the inlet pressure and the column outlet pressure ColumnPressure.
    /// Flow is the volume flow at ambient pressure (EnvironmentPressure), ml/min; Speed is the mean
    /// linear velocity, cm/s. One of SetPressure (inlet, over ambient), SetFlow, SetSpeed fixes the
    /// inlet pressure, the others follow from it. Ratio is the split ratio of the inlet.
    /// </summary>
    internal class GasCalculator
    {
        /// <summary>
        /// Dynamic viscosity at 273.15 K (poise) and Sutherland constant (K) per gas code. The device's
        /// gas codes name no gases in this code, so the table has no entries yet: an unknown gas gives NaN.
        /// </summary>
        private static readonly Dictionary<GasType, (double Viscosity0, double Sutherland)> Gases = new();

        private const double T0 = 273.15;

        private double _inletPressure = double.NaN;

        public double ColumnLength { get; set; }

        public double ColumnRadius { get; set; }

        public double ColumnTemp { get; set; } = T0 + 20;

        public GasType GasType { get; set; }

        public double EnvironmentPressure { get; set; }

        public double ColumnPressure { get; set; }

        public double Ratio { get; private set; }

        public double Flow => VolumeFlow(_inletPressure) * 60d;

        public double Speed => MeanSpeed(_inletPressure);

        public void SetRatio(double ratio)
        {
            Ratio = ratio;
        }

        /// <param name="pressure">Inlet pressure over ambient, dyn/cm2</param>
        public void SetPressure(double pressure)
        {
            _inletPressure = EnvironmentPressure + pressure;
        }

        /// <param name="flow">ml/min at ambient pressure</param>
        public void SetFlow(double flow)
        {
            var po = ColumnPressure;
            _inletPressure = Math.Sqrt(po * po + flow / 60d / Conductance() * EnvironmentPressure);
        }

        /// <param name="speed">Mean linear velocity, cm/s</param>
        public void SetSpeed(double speed)
        {
            // The speed grows with the inlet pressure: bisection between the outlet pressure and a
            // bound doubled until it is passed.
            var low = ColumnPressure;
            var high = Math.Max(ColumnPressure, EnvironmentPressure) * 2;
            for (var i = 0; i < 64 && MeanSpeed(high) < speed; i++)
                high *= 2;
            for (var i = 0; i < 100; i++)
            {
                var middle = (low + high) / 2;
                if (MeanSpeed(middle) < speed)
                    low = middle;
                else
                    high = middle;
            }
            _inletPressure = (low + high) / 2;
        }

        private double Viscosity()
        {
            if (!Gases.TryGetValue(GasType, out var gas))
                return double.NaN;
            return gas.Viscosity0 * (T0 + gas.Sutherland) / (ColumnTemp + gas.Sutherland) * Math.Pow(ColumnTemp / T0, 1.5);
        }

        /// <summary>
        /// pi r^4 / (16 eta L): volume flow at pressure P times P equals it times (Pi^2 - Po^2).
        /// </summary>
        private double Conductance()
        {
            return Math.PI * Math.Pow(ColumnRadius, 4) / (16 * Viscosity() * ColumnLength);
        }

        /// <summary>
        /// cm3/s at ambient pressure.
        /// </summary>
        private double VolumeFlow(double inletPressure)
        {
            var po = ColumnPressure;
            return Conductance() * (inletPressure * inletPressure - po * po) / EnvironmentPressure;
        }

        /// <summary>
        /// Column length over the hold-up time, the local velocity being r^2 (Pi^2 - Po^2) / (16 eta L p(x)).
        /// </summary>
        private double MeanSpeed(double inletPressure)
        {
            var pi = inletPressure;
            var po = ColumnPressure;
            if (pi <= po)
                return 0;
            // Hold-up time t = 32 eta L^2 (Pi^3 - Po^3) / (3 r^2 (Pi^2 - Po^2)^2), here with C' = pi r^4 / (16 eta).
            var cPrime = Math.PI * Math.Pow(ColumnRadius, 4) / (16 * Viscosity());
            var holdUp = 2 * Math.PI * ColumnRadius * ColumnRadius * ColumnLength * ColumnLength * (pi * pi * pi - po * po * po)
                         / (3 * cPrime * Math.Pow(pi * pi - po * po, 2));
            return ColumnLength / holdUp;
        }
    }
}
