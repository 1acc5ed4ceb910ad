/*
 * One Serialize serves both directions: each field gives the wrapper a getter and a setter, in
 * wire order. Updated is raised only when the wrapper is a reader.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Post-run of the oven: time in milliseconds, temperature in thousandths of a degree, the flows
    /// of channels 1 and 2 in hundredths.
    /// </summary>
    class PostRunPacket : PacketBase
    {
        protected override byte P => 0x00;

        protected override byte C => 0x25;

        public override void Serialize(Wrapper wrapper)
        {
            // Wire order is a 4-byte time, a 4-byte temperature and two 2-byte flows, 12 bytes in
            // all.
            wrapper.AsUInt32(() => PostRunTime, u => PostRunTime = u);
            // On read, a raw 150500 becomes 150.5 degrees.
            wrapper.AsUInt32(() => PostRunTemperature * 1000, d => PostRunTemperature = d / 1000.0);
            // On read, a raw 1250 becomes 12.5; the 2-byte field can carry at most 655.35.
            wrapper.AsUInt16(() => Channel1Flow * 100, d => Channel1Flow = d / 100.0);
            wrapper.AsUInt16(() => Channel2Flow * 100, d => Channel2Flow = d / 100.0);
            // A write raises no Updated.
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        uint _postRunTime;

        public uint PostRunTime
        {
            get => _postRunTime;
            set => SetProperty(ref _postRunTime, value);
        }

        double _postRunTemperature;

        public double PostRunTemperature
        {
            get => _postRunTemperature;
            set => SetProperty(ref _postRunTemperature, value);
        }

        double _channel1Flow;

        public double Channel1Flow
        {
            get => _channel1Flow;
            set => SetProperty(ref _channel1Flow, value);
        }

        double _channel2Flow;

        public double Channel2Flow
        {
            get => _channel2Flow;
            set => SetProperty(ref _channel2Flow, value);
        }
    }
}
