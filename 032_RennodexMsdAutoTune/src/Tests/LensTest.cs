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
		/// Resets the measured results inside one init block, while Start and End keep their
		/// configured sweep limits.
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


		/// <summary>
		/// Sweep limits per channel: Extr runs 1 to 130, the four lenses -130 to 129.75, and Omega
		/// sweeps downward from 0 to -130.
		/// </summary>
		public LensTest()
		{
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
	}
}
