using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public partial class LensTune
    {
        /// <summary>
        /// The x of the vertex of the parabola through the three points; the middle x when they lie on a line.
        /// </summary>
        private static double SolveParabolic3(double x1, double y1, double x2, double y2, double x3, double y3, object info)
        {
            var denominator = (x1 - x2) * (x1 - x3) * (x2 - x3);
            var a = (x3 * (y2 - y1) + x2 * (y1 - y3) + x1 * (y3 - y2)) / denominator;
            var b = (x3 * x3 * (y1 - y2) + x2 * x2 * (y3 - y1) + x1 * x1 * (y2 - y3)) / denominator;
            var result = a == 0 ? x2 : -b / (2 * a);
            Log.Instance.Info("Parabolic3", new { x1, y1, x2, y2, x3, y3, result, info });
            return result;
        }

        /// <summary>
        /// Finds the voltage of the highest peaks and keeps it in the state's tune; false when no scan gave one.
        /// </summary>
        protected override bool Run(QueueState state, Action checkCancellation)
        {
            Tune(state, state.Msd.WebEvent);
            if (Result is not double voltage)
            {
                return false;
            }

            var tune = state.Tune;
            switch (Settings.Type)
            {
                case LensSettingsType.ElectronsEnergy:
                    tune.ElectronEnergy = voltage;
                    break;
                case LensSettingsType.ElectronLensVoltage:
                    tune.ElectronLensVoltage = voltage;
                    break;
                case LensSettingsType.EmissionCurrent:
                    tune.EmissionCurrent = voltage;
                    break;
                case LensSettingsType.Lens1Voltage:
                    tune.Lens1Voltage = voltage;
                    break;
                case LensSettingsType.Lens2Voltage:
                    tune.Lens2Voltage = voltage;
                    break;
                case LensSettingsType.Lens3Voltage:
                    tune.Lens3Voltage = voltage;
                    break;
                case LensSettingsType.PrefilterOffset:
                    tune.PrefilterOffset = voltage;
                    state.Msd.Connection.SetDac(DacChannel.Prefilter, voltage);
                    break;
            }
            return true;
        }
    }

    public partial class IonRatioTune
    {
        /// <summary>
        /// Keeps the intensity correction steps in the state's tune.
        /// </summary>
        protected override bool Run(QueueState state, Action checkCancellation)
        {
            Tune(state, state.Msd.WebEvent);
            if (Result == null || Result.Count == 0)
            {
                return false;
            }

            state.Tune.Intervals = Result.ToArray();
            return true;
        }
    }
}
