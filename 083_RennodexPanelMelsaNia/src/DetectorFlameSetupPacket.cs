/*
 * A packet with C 0x21 and the constructor's detector code as P. Its two-byte body is AutoIgnition
 * then IgnitionThreshold; Serialize writes or reads them depending on the wrapper and raises
 * Updated after a read.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Flame setup of one detector: automatic ignition and the ignition threshold, one byte each.
    /// </summary>
    class DetectorFlameSetupPacket : PacketBase
    {
        private readonly byte _detectorCode;

        public DetectorFlameSetupPacket(byte detectorCode)
        {
            _detectorCode = detectorCode;
        }

        protected override byte P => _detectorCode;
        protected override byte C => 0x21;

        public override void Serialize(Wrapper wrapper)
        {
            // The order of these two calls is the wire order. On read the first body byte fills
            // AutoIgnition and the second fills IgnitionThreshold, so swapping the calls would
            // swap the two values on both sides.
            wrapper.AsByte(() => AutoIgnition, b => AutoIgnition = b);
            wrapper.AsByte(() => IgnitionThreshold, b => IgnitionThreshold = b);
            if (wrapper is ReaderWrapper)
            {
                // Raised once after both bytes are read, so a listener sees the two values
                // together.
                RaiseUpdated();
            }
        }

        byte _autoIgnition;

        public byte AutoIgnition
        {
            get => _autoIgnition;
            set => SetProperty(ref _autoIgnition, value);
        }

        byte _ignitionThreshold;

        public byte IgnitionThreshold
        {
            get => _ignitionThreshold;
            set => SetProperty(ref _ignitionThreshold, value);
        }
    }
}
