/*
 * Models six stream valves and maps them into one packet in two passes. The first pass covers each
 * valve's four times, initial position and prelaunch, and the second covers the turn-off and
 * waiting times of all six valves. Times are multiplied by 60 on the wire and divided back on
 * read. Serialize, Id and MaxLength are virtual, so StreamValvePacketEx can reuse the same valve
 * models with another layout and identifier.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
	public class StreamValvePacket : NotifyPropertyChanged, IIgnorablePacket<byte>
    {
		private const byte ID = 0x51;
		private readonly StreamValve[] _streamValves;

		public StreamValve[] StreamValves => _streamValves;
        public StreamValvePacket() : base()
        {
			// The count of six fixes the packet length. The array is readonly, so callers change
			// values inside each valve, not the set of valves.
			_streamValves = new StreamValve[]
			{
				new StreamValve(),
				new StreamValve(),
				new StreamValve(),
				new StreamValve(),
				new StreamValve(),
				new StreamValve()
			};
		}

		public virtual void Serialize(Wrapper wrapper)
        {
			foreach(var streamValve in this.StreamValves)
            {
				for (int i = 0; i < 4; i++)
				{
					int index = i;
					// A Times array longer than four is not sent. Four zero placeholders keep the
					// layout fixed, and a read discards them.
					if (streamValve.Times.Length > 4)
					{
						wrapper.AsUInt16(() => 0x00, _ => { });
					}
					else
					{
						// Scaled by 60: 1.5 goes out as 90 and reads back as 90 / 60 = 1.5.
						wrapper.AsUInt16(() => streamValve.Times[index] * 60, d => streamValve.Times[index] = d / 60);
					}
					
				}
				wrapper.AsByte(() => streamValve.InitialPosition, obj => streamValve.InitialPosition = obj);
				wrapper.AsByte(() => streamValve.Prelaunch, obj => streamValve.Prelaunch = obj);
			}
			// This second pass runs after all six valve blocks. Merging it into the first loop
			// would shift every later field.
			foreach(var streamValve in this.StreamValves)
            {
				wrapper.AsUInt16(() => streamValve.TurnOffTime * 60, d => streamValve.TurnOffTime = d / 60);
				wrapper.AsUInt16(() => streamValve.WaitingTime * 60, d => streamValve.WaitingTime = d / 60);
			}
			if(wrapper is ReaderWrapper)
            {
				this.RaiseUpdated();
            }
		}

		/// <summary>
		/// Protected so that subclasses can raise Updated, because C# lets only the declaring class
		/// invoke an event.
		/// </summary>
		protected void RaiseUpdated()
        {
			PacketHelper.RaiseUpdated(this.Updated, this);
        }

        public event EventHandler? Updated;

        public virtual byte Id => ID;
		public virtual byte MaxLength => ThisMaxLength;
        public bool Ignore { get; set; }

		/// <summary>
		/// Measured from a default instance of this class. The subclass keeps its own value because
		/// its layout differs.
		/// </summary>
		private static readonly byte ThisMaxLength = new Lazy<byte>(() => new StreamValvePacket().Length()).Value;

        

		public class StreamValve : NotifyPropertyChanged
		{
			private double[] _times;
			private ushort _initialPosition;
			private ushort _prelaunch;
			private double _turnOffTime;
			private double _waitingTime;

			public StreamValve() : base()
            {
                _times = new double[4];
            }

			public string InitialPositionPropertyName = "InitialPosition";
			public string TurnOffTimePropertyName = "TurnOffTime";
			public string WaitingTimePropertyName = "WaitingTime";

			public double[] Times { get => _times; set => SetProperty(ref _times, value); }
			public ushort InitialPosition { get => _initialPosition; set => SetProperty(ref _initialPosition, value, InitialPositionPropertyName); }
			public ushort Prelaunch { get => _prelaunch; set => SetProperty(ref _prelaunch, value); }
			public double TurnOffTime { get => _turnOffTime; set => SetProperty(ref _turnOffTime, value, TurnOffTimePropertyName); }
			public double WaitingTime { get => _waitingTime; set => SetProperty(ref _waitingTime, value, WaitingTimePropertyName); }
		}
	}
}
