/*
 * Maps four valves to and from a packet, each with four times and a prelaunch value, and raises
 * Updated after a read.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
	public class ValvePacket : NotifyPropertyChanged, IIgnorablePacket<byte>
    {
		private const byte Id = 0x51;
		private readonly Valve[] _valves;

		public Valve[] Valves => _valves;
		public ValvePacket() : base()
        {
            _valves = new Valve[]
			{
				new Valve(),
				new Valve(),
				new Valve(),
				new Valve()
			};
		}

		public void Serialize(Wrapper wrapper)
        {
			foreach (Valve valve in Valves)
            {
				for (int i = 0; i < 4; i++)
				{
					int index = i;
					// A Times array longer than four is replaced by four zeros so each valve block
					// keeps its size. A read discards them.
					if (valve.Times.Length > 4)
					{
						wrapper.AsUInt16(() => 0x00, _ => { });
					} else
					{
						// Scaled by 60: 2.5 is written as 150 and read back as 150 / 60 = 2.5.
						wrapper.AsUInt16(() => valve.Times[index] * 60, d => valve.Times[index] = d / 60);
					}
					
				}
				// Prelaunch is sent here with AsUInt16, whereas the stream valve packets send it
				// with AsByte.
				wrapper.AsUInt16(() => valve.Prelaunch, obj => valve.Prelaunch = obj);
			}

			if(wrapper is ReaderWrapper)
            {
				PacketHelper.RaiseUpdated(Updated, this);
            }
		}

		public event EventHandler? Updated;

		byte IPacket<byte>.Id => Id;
		byte IPacket<byte>.MaxLength => MaxLength;
        public bool Ignore { get; set; }

		private static readonly byte MaxLength = new Lazy<byte>(() => new ValvePacket().Length()).Value;

        public class Valve : NotifyPropertyChanged
		{
			private double[] _times;
			private ushort _prelaunch;

			public Valve() : base()
            {
				// Four entries, matching the loop count in Serialize.
				_times = new double[4];
            }

			public double[] Times { get => _times; set => SetProperty(ref _times, value); }
			public ushort Prelaunch { get => _prelaunch; set => SetProperty(ref _prelaunch, value); }
		}


	}
}
