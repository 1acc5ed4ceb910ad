/*
 * Measures how much signal stays in the 31–33 mass window after the GC gas is switched off,
 * compared with the signal while it is on, and reports the ratio as a leakage percentage. Run1
 * clears the three rows and prepares the web table. It turns the pump on and gas off, then scans
 * once with GC gas on and once after setting the calibration gas to none. It fills the rows in
 * order: gas on, gas off, leakage.
 */
using System.Collections.ObjectModel;
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;


namespace Rennodex.Msd.AutoTune.Tests
{
	public class LeakTest : QueueItem
	{
		private readonly ReadOnlyCollection<TestTableRow> _result;


		public override string Name => Resources.LeakTest;

		public IList<TestTableRow> Result => _result;


		/// <summary>
		/// Returns NaN when SendMethodAndScan reports failure; otherwise returns the largest value
		/// of the built scan, with every segment repeated ten times. max stays 0 if the scan
		/// callback is never invoked.
		/// </summary>
		private static double Scan(QueueState state, Method method)
		{
			double max = 0;
			return !state.Msd.SendMethodAndScan(method, state.Tune, state.Noise,
					writableMethod => { foreach (var segment in writableMethod.Segments) { segment.NumRepeats = 10; } },
					scanBuilded => { max = scanBuilded.Values.Max(); })
				? double.NaN
				: max;
		}

		/// <summary>
		/// Takes the web sink as a parameter so results can go to any IEvent; Run passes
		/// state.Msd.WebEvent.
		/// </summary>
		internal bool Run1(QueueState state, Action checkCancellation, IEvent web)
		{
			foreach (TestTableRow row in Result)
				row.Clear();

			web.InitLayout(1, 0);
			web.InitTable(0, "Name", "Measured");

			// A 'C' ionization type skips the measurement and passes, leaving all rows cleared.
			if (state.Tune.IonizationType == 'C')
				return true;

			var method = Method.Create(
				new MethodScan
				{
					MinMass = 31,
					MaxMass = 33,
					Duration = 0.2
				});
			Log.Instance.Info("METHOD:" + Environment.NewLine + method);

			if (!state.Msd.Connection.SetDigital(DigitalState.PumpOn | DigitalState.GasOff))
				return false;

			state.Msd.SetCalibrationGas(CalibrationGas.GcGasOn, checkCancellation);
			double gasIsOn = Scan(state, method);
			Result[0].Cell.SetValue(gasIsOn);
			web.UpdateTable(0, true, Result[0].WebTableCells());

			state.Msd.SetCalibrationGas(CalibrationGas.None, checkCancellation, 45000);
			double gasIsOff = Scan(state, method);
			Result[1].Cell.SetValue(gasIsOff);
			web.UpdateTable(0, true, Result[1].WebTableCells());

			// Example: 2000 with gas on and 50 with gas off give 50 / 2000 * 100 = 2.5, inside the
			// accepted 0..5 range.
			Result[2].Cell.SetRangeValue(gasIsOff / gasIsOn * 100, 0, 5);
			web.UpdateTable(0, true, Result[2].WebTableCells());

			// The test passes only when all three rows are valid, so a failed scan on either side
			// also fails it.
			return Result.All(item => item.IsValid);
		}

		public LeakTest()
		{
			_result = Array.AsReadOnly(
				new[]
				{
					new TestTableRow(Resources.LeakTest_GasIsOn, 1),
					new TestTableRow(Resources.LeakTest_GasIsOff, 1),
					new TestTableRow(Resources.LeakTest_Leakage, 1)
				});
		}
	
		protected override bool Run(QueueState state, Action checkCancellation)
		{
			return Run1(state, checkCancellation, state.Msd.WebEvent);
		}
	}
}
