/*
 * Runs device self-tests, each of which fills a fixed table of named rows. TableTest.Run clears
 * the rows, lays out one web table and calls the subclass's Measure, and the test passes only when
 * every row is valid. Measure switches hardware or reads status, stores each reading with its
 * allowed range in a row, and shows that row at once. Yes/no checks are stored as 1 or 0 against
 * the range 1 to 1.
 */
using System.Collections.ObjectModel;
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;

namespace Rennodex.Msd.AutoTune.Tests
{
    /// <summary>
    /// A test whose result is a table of rows, shown on the page as it is measured.
    /// </summary>
    public abstract class TableTest : QueueItem
    {
        /// <summary>
        /// Holds one row per constructor name, in the given order, for the test's whole life.
        /// Result exposes it as IList, but being read-only it refuses adds and removes.
        /// </summary>
        private readonly ReadOnlyCollection<TestTableRow> _result;

        public IList<TestTableRow> Result => _result;

        protected TableTest(params string[] rows)
        {
            _result = Array.AsReadOnly(rows.Select(row => new TestTableRow(row, 2)).ToArray());
        }

        protected abstract void Measure(QueueState state, Action checkCancellation, IEvent web);

        protected void Show(IEvent web, int row)
        {
            // Table 0 is the one Run creates with InitTable, and each call sends the cells of a
            // single row.
            web.UpdateTable(0, true, Result[row].WebTableCells());
        }

        protected override bool Run(QueueState state, Action checkCancellation)
        {
            var web = state.Msd.WebEvent;
            // Clearing first keeps the values of an earlier run from counting in this one.
            foreach (var row in Result) row.Clear();
            web.InitLayout(1, 0);
            web.InitTable(0, "Name", "Measured");
            Measure(state, checkCancellation, web);
            return Result.All(row => row.IsValid);
        }

        /// <summary>
        /// The diagnostic block after the detector has had the time to follow a switch.
        /// </summary>
        protected static DiagnosticReadable Settled(QueueState state, Action checkCancellation)
        {
            // Waits through the cancellation-aware helper, then reads the diagnostic block, which
            // may be null; callers turn a null into NaN.
            checkCancellation.Wait(2000);
            return state.Msd.Diagnostic;
        }
    }

    /// <summary>
    /// The cathode gives emission when switched on.
    /// </summary>
    public class CathodeTest : TableTest
    {
        public override string Name => Resources.CathodeTest;

        public CathodeTest() : base(Resources.CathodeTest_Emission)
        {
        }

        protected override void Measure(QueueState state, Action checkCancellation, IEvent web)
        {
            state.Msd.Connection.SetDigital(DigitalState.FilaOn);
            // Any emission of 0.01 or more passes, and a missing diagnostic block gives NaN.
            Result[0].Cell.SetRangeValue(Settled(state, checkCancellation)?.Voltages.CgOutFb ?? double.NaN, 0.01, double.MaxValue);
            Show(web, 0);
        }
    }

    /// <summary>
    /// Multiplier and dynode switch on without an overheating or overcurrent alert.
    /// </summary>
    public class DetectorTest : TableTest
    {
        public override string Name => Resources.DetectorTest;

        public DetectorTest() : base(Resources.DetectorTest_Multiplier, Resources.DetectorTest_Dynode)
        {
        }

        protected override void Measure(QueueState state, Action checkCancellation, IEvent web)
        {
            state.Msd.Connection.SetDigital(DigitalState.MultOn | DigitalState.DynOn);
            // Called only for its wait; both rows then read alert flags, not the diagnostic block.
            Settled(state, checkCancellation);
            // No alert gives 1 and an alert gives 0, and the range 1 to 1 accepts only the 1.
            Result[0].Cell.SetRangeValue(state.Msd.Alerts.HasFlag(Alerts.MultiplierOverheating) ? 0 : 1, 1, 1);
            Show(web, 0);
            Result[1].Cell.SetRangeValue(state.Msd.Alerts.HasFlag(Alerts.DynodeOvercurrent) ? 0 : 1, 1, 1);
            Show(web, 1);
        }
    }

    /// <summary>
    /// With the RF generator on, the bender reads back the configured voltage within 10 %.
    /// </summary>
    public class RodTest : TableTest
    {
        public override string Name => Resources.RodTest;

        public RodTest() : base(Resources.RodTest_Bender)
        {
        }

        protected override void Measure(QueueState state, Action checkCancellation, IEvent web)
        {
            state.Msd.Connection.SetDigital(DigitalState.OscillatorOn);
            var bender = state.Msd.Connection.Configuration?.Bender ?? double.NaN;
            // The absolute value keeps the range in order for negative settings. A bender of 200
            // gives 180 to 220, and -200 gives -220 to -180. A missing configuration gives NaN for
            // both bounds.
            var tolerance = Math.Abs(bender) * 0.1;
            Result[0].Cell.SetRangeValue(Settled(state, checkCancellation)?.Voltages.BenderRb ?? double.NaN, bender - tolerance, bender + tolerance);
            Show(web, 0);
        }
    }

    /// <summary>
    /// The generator frequency is set (above zero).
    /// </summary>
    public class FreqTest : TableTest
    {
        public override string Name => Resources.FreqTest;

        public FreqTest() : base(Resources.FreqTest_Frequency)
        {
        }

        protected override void Measure(QueueState state, Action checkCancellation, IEvent web)
        {
            // Nothing is switched or waited for. With double.Epsilon as the lower bound, zero
            // fails and any positive frequency passes.
            Result[0].Cell.SetRangeValue(state.Msd.Connection.Configuration?.Frequency ?? double.NaN, double.Epsilon, double.MaxValue);
            Show(web, 0);
        }
    }

    /// <summary>
    /// The calibration peak at m/z 69 stands ten times above the noise.
    /// </summary>
    public class GainTest : TableTest
    {
        public override string Name => Resources.GainTest;

        public GainTest() : base(Resources.GainTest_Height)
        {
        }

        protected override void Measure(QueueState state, Action checkCancellation, IEvent web)
        {
            state.Msd.SetCalibrationGas(CalibrationGas.Low, checkCancellation);
            double height = double.NaN;
            // Scans a 66.5 to 71.5 window around m/z 69, and the callback below repeats each
            // segment three times. Height becomes the largest scan value, or NaN for an empty
            // scan.
            var method = Method.Create(new MethodScan { MinMass = 66.5, MaxMass = 71.5, Duration = 0.1 });
            if (state.Msd.SendMethodAndScan(method, state.Tune, state.Noise,
                    writableMethod => { foreach (var segment in writableMethod.Segments) segment.NumRepeats = 3; },
                    scanBuilded => height = scanBuilded.Values.DefaultIfEmpty(double.NaN).Max()))
            {
                // The row is set only when the scan succeeded. The floor is ten times the noise
                // but never below 10: noise 0.4 gives 10, and noise 50 gives 500.
                Result[0].Cell.SetRangeValue(height, 10.0 * Math.Max(1, state.Noise), double.MaxValue);
            }
            // The gas goes back to None after a failed scan as well.
            state.Msd.SetCalibrationGas(CalibrationGas.None, checkCancellation);
            Show(web, 0);
        }
    }

    /// <summary>
    /// The detector is out of its start-up stages and its heaters are warm.
    /// </summary>
    public class SystemTest : TableTest
    {
        public override string Name => Resources.SystemTest;

        public SystemTest() : base(Resources.SystemTest_Vacuum, Resources.SystemTest_SourceTemperature, Resources.SystemTest_LineTemperature)
        {
        }

        protected override void Measure(QueueState state, Action checkCancellation, IEvent web)
        {
            var stage = state.Msd.Status.Stage;
            // Passes only in the Method, Scanning or Stopped stage.
            Result[0].Cell.SetRangeValue(stage == Stage.Method || stage == Stage.Scanning || stage == Stage.Stopped ? 1 : 0, 1, 1);
            Show(web, 0);
            // Read once, with no switching or wait. Both temperature rows come from this same
            // block and must lie between 100 and 350.
            var diagnostic = state.Msd.Diagnostic;
            Result[1].Cell.SetRangeValue(diagnostic?.Temperatures.SrcTemp ?? double.NaN, 100, 350);
            Show(web, 1);
            Result[2].Cell.SetRangeValue(diagnostic?.Temperatures.LinTemp ?? double.NaN, 100, 350);
            Show(web, 2);
        }
    }
}
