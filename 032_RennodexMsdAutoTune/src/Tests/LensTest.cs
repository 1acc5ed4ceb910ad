/*
 * Checks that each ion-optics lens responds by sweeping one DAC channel at a time across a voltage
 * range while scanning the m/z 69 peak. A lens fails when its peak heights do not spread.
 * LensVoltage holds one lens's sweep range, measured heights, spread and verdict. LensTest owns
 * six of them in fixed order and maps each lens to its DAC channel. After all sweeps the
 * calibration gas is switched off and the DAC channels are reloaded from the tune.
 */
using System.Collections.ObjectModel;
using Rennodex.Msd.AutoTune.Properties;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;


namespace Rennodex.Msd.AutoTune.Tests
{
	public class LensVoltage : NotifyPropertyChanged
	{
		private readonly LensChannel _channel;
		private double _start;
		private double _end;
		private IList<double> _values;
		private double _standardDeviation;
		/// <summary>
		/// Starts true, so a lens that has not been swept reads as passing until Run sets it.
		/// </summary>
		private bool _isInRange = true;


		public LensChannel Channel => _channel;

		public double Start
		{
			get => _start;
			internal set => SetProperty(ref _start, value);
		}

		public double End
		{
			get => _end;
			internal set => SetProperty(ref _end, value);
		}

		public IList<double> Values
		{
			get => _values;
			internal set => SetProperty(ref _values, value);
		}

		public double StandardDeviation
		{
			get => _standardDeviation;
			internal set => SetProperty(ref _standardDeviation, value);
		}

		public bool IsInRange
		{
			get => _isInRange;
			internal set => SetProperty(ref _isInRange, value);
		}

		/// <summary>
		/// Resets results only; Start and End stay, so the same sweep range is reused on every run.
		/// </summary>
		internal void Clear()
		{
			BeginInit();
			Values = null;
			StandardDeviation = 0;
			IsInRange = true;
			EndInit();
		}

		public LensVoltage(LensChannel channel, double start, double end)
		{
			_channel = channel;
			_start = start;
			_end = end;
		}
	}

	public class LensTest : QueueItem
	{
		private readonly ReadOnlyCollection<LensVoltage> _result;


		public override string Name => Resources.LensTest;

		public IList<LensVoltage> Result => _result;


		public LensTest()
		{
			// Lens1 to Lens4 sweep upward from -130 to 129.75, while Omega sweeps downward from 0
			// to -130; the interpolation in Run works in either direction.
			_result = Array.AsReadOnly(
				new[]
				{
					new LensVoltage(LensChannel.Extr, 1, 130),
					new LensVoltage(LensChannel.Lens1, -130, 130 - 0.25),
					new LensVoltage(LensChannel.Lens2, -130, 130 - 0.25),
					new LensVoltage(LensChannel.Lens3, -130, 130 - 0.25),
					new LensVoltage(LensChannel.Lens4, -130, 130 - 0.25),
					new LensVoltage(LensChannel.Omega, 0, -130)
				});
		}
	
		private static DacChannel GetDacChannel(LensChannel channel)
		{
			switch (channel)
			{
				case LensChannel.Extr: return DacChannel.EIonFoc;
				case LensChannel.Lens1: return DacChannel.Lens1;
				case LensChannel.Lens2: return DacChannel.Lens2;
				case LensChannel.Lens3: return DacChannel.Prefilter;
				case LensChannel.Lens4: return DacChannel.IonOffset;
				// Any channel not listed above, Omega included, drives the electron lens.
				default: return DacChannel.ElectronLens;
			}
		}

		/// <summary>
		/// Steps each lens from Start to End in ten steps, scanning the calibration peak at m/z 69 at each step;
		/// a lens that works moves the peak height, so its heights must spread. The tune's voltages are set back
		/// afterwards.
		/// </summary>
		protected override bool Run(QueueState state, Action checkCancellation)
		{
			var web = state.Msd.WebEvent;
			web.InitLayout(1, 0);
			web.InitTable(0, "Lens", "Deviation");
			state.Msd.SetCalibrationGas(CalibrationGas.Low, checkCancellation);
			var method = Method.Create(new MethodScan { MinMass = 66.5, MaxMass = 71.5, Duration = 0.1 });
			foreach (LensVoltage lens in Result)
			{
				lens.Clear();
				var heights = new List<double>();
				for (var step = 0; step <= 10; step++)
				{
					checkCancellation();
					// Eleven points, step 0 to 10 inclusive. For Lens1, step 5 gives -130 + 259.75
					// * 5 / 10 = -0.125; for Extr, step 1 gives 1 + 129 / 10 = 13.9.
					var voltage = lens.Start + (lens.End - lens.Start) * step / 10;
					// Stays NaN when the DAC write fails or the scan yields no values.
					double height = double.NaN;
					if (state.Msd.Connection.SetDac(GetDacChannel(lens.Channel), voltage))
					{
						state.Msd.SendMethodAndScan(method, state.Tune, state.Noise,
							writableMethod => { foreach (var segment in writableMethod.Segments) segment.NumRepeats = 1; },
							scanBuilded => height = scanBuilded.Values.DefaultIfEmpty(double.NaN).Max());
					}
					heights.Add(height);
				}
				var mean = heights.Average();
				lens.Values = heights;
				// Population standard deviation, dividing by the count. A single NaN height makes
				// the mean and the deviation NaN, and NaN > 0 is false, so that lens fails.
				lens.StandardDeviation = Math.Sqrt(heights.Average(h => (h - mean) * (h - mean)));
				// Any nonzero spread passes; only a perfectly flat or NaN response fails.
				lens.IsInRange = lens.StandardDeviation > 0;
				web.UpdateTable(0, true, new TableCell { Value = lens.Channel.ToString() }, new TableCell { Value = lens.StandardDeviation.ToString("g3"), Color = Color.FromBool(lens.IsInRange) });
			}
			state.Msd.SetCalibrationGas(CalibrationGas.None, checkCancellation);
			// Writes the tune's stored voltages back onto the six DAC channels the sweeps changed.
			var tune = state.Tune;
			state.Msd.Connection.SetDac(DacChannel.EIonFoc, tune.Lens1Voltage);
			state.Msd.Connection.SetDac(DacChannel.Lens1, tune.Lens2Voltage);
			state.Msd.Connection.SetDac(DacChannel.Lens2, tune.Lens3Voltage);
			state.Msd.Connection.SetDac(DacChannel.ElectronLens, tune.ElectronLensVoltage);
			state.Msd.Connection.SetDac(DacChannel.Prefilter, tune.PrefilterOffset);
			state.Msd.Connection.SetDac(DacChannel.IonOffset, tune.IonOffsetMin);
			return Result.All(lens => lens.IsInRange);
		}
	}
}
