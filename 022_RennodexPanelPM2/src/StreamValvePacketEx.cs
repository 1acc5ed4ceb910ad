/*
 * Serializes the same six stream valves under identifier 0xF2, with one block per valve. Each
 * block holds four times as 32-bit values, then initial position, prelaunch, turn-off time and
 * waiting time. Unlike the base packet, no second pass follows the valve blocks.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using static Rennodex.Panel.PM2.StreamValvePacket;

namespace Rennodex.Panel.PM2
{
	public class StreamValvePacketEx : StreamValvePacket
    {
        public override byte Id => 0xF2;

        public override void Serialize(Wrapper wrapper)
        {
            for(int i = 0; i < StreamValves.Length; i++)
            {
                var streamValve = StreamValves[i];
				const double kTime = 10.0;
				
				for (int i2 = 0; i2 < 4; i2++)
				{
					int index = i2;
					// As in the base packet, a Times array longer than four is replaced by four
					// zero placeholders, and a read discards them.
					if (streamValve.Times.Length > 4)
					{
						wrapper.AsUInt32(() => 0x00, _ => { });
					}
					else
					{
						// Times carry an extra factor of 10: 1.5 goes out as 1.5 × 60 × 10 = 900
						// and reads back as 900 / 60 / 10 = 1.5.
						wrapper.AsUInt32(() => streamValve.Times[index] * 60 * kTime, d => streamValve.Times[index] = d / 60 / kTime);
					}

				}
				wrapper.AsByte(() => streamValve.InitialPosition, obj => streamValve.InitialPosition = obj);
				wrapper.AsByte(() => streamValve.Prelaunch, obj => streamValve.Prelaunch = obj);
				wrapper.AsUInt16(() => streamValve.TurnOffTime * 60, d => streamValve.TurnOffTime = d / 60);
				wrapper.AsUInt16(() => streamValve.WaitingTime * 60, d => streamValve.WaitingTime = d / 60);
			}

			if (wrapper is ReaderWrapper)
			{
				RaiseUpdated();
			}
		}
        /// <summary>
        /// Overridden so the length is measured with this class's layout rather than the base one.
        /// </summary>
        public override byte MaxLength => ThisMaxLength;

        private static readonly byte ThisMaxLength = new Lazy<byte>(() => new StreamValvePacketEx().Length()).Value;
    }
    
}
