/*
 * A packet with C 0x22 and the constructor's detector code as P. Its body is only the sampling
 * frequency, written or read by Serialize depending on the wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// A/D converter setup of one detector: the sampling frequency in hertz.
    /// </summary>
    class DetectorADParameterSetupPacket : PacketBase
    {
        private readonly byte _detectorCode;

        public DetectorADParameterSetupPacket(byte detectorCode)
        {
            _detectorCode = detectorCode;
        }

        protected override byte P => _detectorCode;
        protected override byte C => 0x22;

        public override void Serialize(Wrapper wrapper)
        {
            // Frequency is held as a uint but goes through the wrapper's 16-bit accessor, so it
            // takes two bytes in the body.
            wrapper.AsUInt16(() => Frequency, u => Frequency = u);
            if (wrapper is ReaderWrapper)
            {
                // Raised only after reading, once Frequency holds the received value.
                RaiseUpdated();
            }
        }

        uint _frequency;

        public uint Frequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value);
        }
    }
}
