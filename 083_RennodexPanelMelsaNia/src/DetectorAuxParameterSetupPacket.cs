/*
 * A packet with C 0x23 and the constructor's detector code as P. Its body is a single OnOffControl
 * byte, which Serialize writes or reads depending on the wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Switching command of one detector: ignition, high voltage, current or optical filter heating
    /// on or off.
    /// </summary>
    class DetectorAuxParameterSetupPacket : PacketBase
    {
        private readonly byte _detectorCode;

        public DetectorAuxParameterSetupPacket(byte detectorCode)
        {
            _detectorCode = detectorCode;
        }

        protected override byte P => _detectorCode;
        protected override byte C => 0x23;

        public override void Serialize(Wrapper wrapper)
        {
            // The enum is cast to a byte on write and back from a byte on read. A received byte
            // that matches no OnOffControl member is still stored as that number, because C# enum
            // casts do not check the value.
            wrapper.AsByte(() => (byte)OnOffControl, b => OnOffControl = (OnOffControl)b);
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        OnOffControl _onOffControl;

        public OnOffControl OnOffControl
        {
            get => _onOffControl;
            set => SetProperty(ref _onOffControl, value);
        }
    }
}
