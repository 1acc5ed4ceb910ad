/*
 * Monitors the supply rails over ten seconds of diagnostic reports. Run clears the twenty
 * PowerSupplyVoltage entries, subscribes to Connection.DiagnosticReaded, waits, then unsubscribes.
 * Each report copies twenty readings into the entries by index and sends the whole table to the
 * web view. Each entry checks its reading against its allowed ranges and tracks the spread between
 * its lowest and highest reading. The test passes only if every entry got a reading, stayed in
 * range and kept its spread within its limit.
 */
using System.Collections.ObjectModel;
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;


namespace Rennodex.Msd.AutoTune.Tests
{
	public class PowerSupplyVoltage : NotifyPropertyChanged
	{
		private readonly string _name;
		private bool _isActual;
		/// <summary>
		/// Allowed bands, any one of which counts as in range; the flash rail, for example, accepts
		/// 1.6..2.0 or 3.1..3.5.
		/// </summary>
		private readonly ReadOnlyCollection<Tuple<double, double>> _valueRanges;
		private double _value;
		private bool _isValueInRange = true;
		private readonly double _minMaxRange;
		private double _min;
		private double _max;


		public string Name => _name;

		public bool IsActual
		{
			get => _isActual;
			private set => SetProperty(ref _isActual, value);
		}

		/// <summary>
		/// Joined for the table's Info text, e.g. "1.6..2/3.1..3.5", using the default number
		/// formatting.
		/// </summary>
		public string ValueRanges => string.Join("/", _valueRanges.Select(range => range.Item1 + ".." + range.Item2));

		public double Value
		{
			get => _value;
			internal set
			{
				// Once a reading falls outside every range, IsValueInRange stays false and later
				// readings no longer change Value. The table therefore shows the first failing
				// reading until Clear.
				if (IsValueInRange)
				{
					SetProperty(ref _value, value);
					IsValueInRange = _valueRanges.Any(range => value.IsInRange(range.Item1, range.Item2));
				}

				// Min/max tracking likewise stops once the spread exceeds MinMaxRange, which
				// freezes MinMax at the first value past the limit.
				if (IsMinMaxInRange)
				{
					bool isChanged = false;
					if (IsActual)
					{
						if (_min > value)
						{
							_min = value;
							isChanged = true;
						}

						if (_max < value)
						{
							_max = value;
							isChanged = true;
						}
					}
					else
					{
						// First reading after Clear: min and max both start at it and the spread
						// is 0. Example: readings 5.00, 5.03 and 4.99 give min 4.99, max 5.03 and
						// MinMax 0.04, within a 0.05 limit.
						_min = _max = value;
						isChanged = true;
					}

					if (isChanged)
						RaisePropertyChanged(nameof(MinMax), nameof(IsMinMaxInRange));
				}

				// Set last, so the first-reading branch above still sees the state from before
				// this reading.
				IsActual = true;
			}
		}

		public bool IsValueInRange
		{
			get => _isValueInRange;
			private set => SetProperty(ref _isValueInRange, value);
		}

		public double MinMaxRange => _minMaxRange;

		public double MinMax => _max - _min;

		/// <summary>
		/// Inclusive. The generator-current entry has an infinite limit, so only its value range
		/// can fail it.
		/// </summary>
		public bool IsMinMaxInRange => MinMax <= MinMaxRange;

		internal void Clear()
		{
			// Writes the fields directly rather than through the setters. This keeps the latches
			// in Value from acting during the reset and re-arms IsValueInRange for the next run.
			_isActual = false;
			_value = _min = _max = 0;
			_isValueInRange = true;
			RaisePropertyChanged();
		}

		public PowerSupplyVoltage(string name, Tuple<double, double>[] valueRanges, double minMaxRange)
		{
			_name = name;
			_valueRanges = Array.AsReadOnly(valueRanges);
			_minMaxRange = minMaxRange;
		}
	}

	public class PowerSupplyTest : QueueItem
	{
		private readonly ReadOnlyCollection<PowerSupplyVoltage> _result;


		public override string Name => Resources.PowerSupplyTest;

		public IList<PowerSupplyVoltage> Result => _result;


		/// <summary>
		/// Index order must match the constructor's list: row i here fills the i-th entry built
		/// there.
		/// </summary>
		private void OnDiagnostic(DiagnosticReadable diagnostic)
		{
			Result[0].Value = diagnostic.Voltages.VCore;
			Result[1].Value = diagnostic.Voltages.VFlash;
			Result[2].Value = diagnostic.Voltages.VOtp;
			Result[3].Value = diagnostic.Voltages.VCc;
			Result[4].Value = diagnostic.Temperatures.PsP5Va;
			Result[5].Value = diagnostic.Voltages.PsP5VRb;
			Result[6].Value = diagnostic.Vacuum.PsP12VRb;
			Result[7].Value = diagnostic.Voltages.PsP15VRb;
			Result[8].Value = diagnostic.Voltages.PsN15VRb;
			Result[9].Value = diagnostic.Voltages.PsP24VRb;
			Result[10].Value = diagnostic.Voltages.PsP150VRb;
			Result[11].Value = diagnostic.Voltages.PsN150VRb;
			Result[12].Value = diagnostic.Voltages.PsP19VRb;
			Result[13].Value = diagnostic.Voltages.PsN19VRb;
			Result[14].Value = diagnostic.Voltages.PsN24VRb;
			Result[15].Value = diagnostic.Voltages.PsP28VRb;
			Result[16].Value = diagnostic.Voltages.PsP36VRb;
			Result[17].Value = diagnostic.Voltages.PsP28CurRb;
			Result[18].Value = diagnostic.Voltages.PsP550VRb;
			Result[19].Value = diagnostic.Voltages.PsN550VRb;
		}

		internal void OnDiagnostic(IEvent web, DiagnosticReadable diagnostic)
		{
			OnDiagnostic(diagnostic);

			// Three cells per entry, matching the Name, Value and Drift columns set up in Run.
			var cells = new List<TableCell>(Result.Count * 3);
			foreach (PowerSupplyVoltage voltage in Result)
			{
				cells.Add(new TableCell { Value = voltage.Name });
				// An entry with no reading yet gets empty value and drift cells instead of zeros.
				if (!voltage.IsActual)
				{
					cells.Add(new TableCell());
					cells.Add(new TableCell());
				}
				else
				{
					cells.Add(
						new TableCell
						{
							Value = $"{voltage.Value:f2}",
							Info = voltage.ValueRanges,
							Color = Color.FromBool(voltage.IsValueInRange)
						});

					cells.Add(
						new TableCell
						{
							Value = $"{voltage.MinMax:f2}",
							Info = $"{voltage.MinMaxRange}",
							Color = Color.FromBool(voltage.IsMinMaxInRange)
						});
				}
			}

			web.UpdateTable(0, false, cells.ToArray());
		}

		public PowerSupplyTest()
		{
			_result = Array.AsReadOnly(
				new[]
				{
					new PowerSupplyVoltage(Resources.PowerSupplyTest_ProcessorCore, new[] { Tuple.Create(1.2, 1.6) }, 0.01),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_ProcessorFlash, new[] { Tuple.Create(1.6, 2.0), Tuple.Create(3.1, 3.5) }, 0.01),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_ProcessorRom, new[] { Tuple.Create(2.2, 2.7) }, 0.01),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_Processor, new[] { Tuple.Create(3.1, 3.5) }, 0.01),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_AnalogPartP5, new[] { Tuple.Create(4.6, 5.4) }, 0.01),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_DigitalPartP5, new[] { Tuple.Create(4.6, 5.4) }, 0.05),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_VacuumP12, new[] { Tuple.Create(11.0, 13.0) }, 0.1),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_AnalogPartP15, new[] { Tuple.Create(13.5, 16.5) }, 0.05),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_AnalogPartN15, new[] { Tuple.Create(-16.5, -13.5) }, 0.05),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_P24, new[] { Tuple.Create(21.6, 27.6) }, 0.05),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_LensesP150, new[] { Tuple.Create(135d, 170d) }, 0.2),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_LensesN150, new[] { Tuple.Create(-170d, -135d) }, 0.2),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_DetectorP19, new[] { Tuple.Create(17.2, 20.8) }, 0.05),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_DetectorN19, new[] { Tuple.Create(-20.8, -17.2) }, 0.05),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_GeneratorN24, new[] { Tuple.Create(-27.6, -21.6) }, 0.1),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_GeneratorP28, new[] { Tuple.Create(25.2, 30.8) }, 0.1),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_GeneratorP36, new[] { Tuple.Create(31.4, 39.6) }, 0.05),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_GeneratorCurrent, new[] { Tuple.Create(0.35, 3.5) }, double.PositiveInfinity),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_DcBoardP550, new[] { Tuple.Create(525d, 565d) }, 1),
					new PowerSupplyVoltage(Resources.PowerSupplyTest_DcBoardN550, new[] { Tuple.Create(-565d, -525d) }, 1)
				});
		}
	
		/// <summary>
		/// Watches the diagnostic blocks for ten seconds; every voltage must stay in its ranges.
		/// </summary>
		protected override bool Run(QueueState state, Action checkCancellation)
		{
			var web = state.Msd.WebEvent;
			foreach (PowerSupplyVoltage voltage in Result)
				voltage.Clear();
			web.InitLayout(1, 0);
			web.InitTable(0, "Name", "Value", "Drift");

			// Kept in a variable so the same delegate instance can be removed in finally, which
			// detaches the handler even if the wait throws.
			Action<DiagnosticReadable> onDiagnostic = diagnostic => OnDiagnostic(web, diagnostic);
			state.Msd.Connection.DiagnosticReaded += onDiagnostic;
			try
			{
				checkCancellation.Wait(10000);
			}
			finally
			{
				state.Msd.Connection.DiagnosticReaded -= onDiagnostic;
			}

			// An entry that never got a reading fails even though its range flags still hold their
			// cleared value of true.
			return Result.All(voltage => voltage.IsActual && voltage.IsValueInRange && voltage.IsMinMaxInRange);
		}
	}
}
