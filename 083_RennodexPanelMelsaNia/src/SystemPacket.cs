/*
 * Holds the two system bytes raw, PressureUnit then PreRun in wire order; a read raises Updated
 * and a write does not.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// System settings of the chromatograph: the pressure unit and the pre-run switch, one byte each.
    /// </summary>
    class SystemPacket : PacketBase
    {
        protected override byte P => 0x00;

        protected override byte C => 0x24;

        public override void Serialize(Wrapper wrapper)
        {
            // The byte is kept as read and is not mapped to PressureUnits here.
            wrapper.AsByte(() => PressureUnit, b => PressureUnit = b);
            wrapper.AsByte(() => PreRun, b => PreRun = b);
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        byte _pressureUnit;

        public byte PressureUnit
        {
            get => _pressureUnit;
            set => SetProperty(ref _pressureUnit, value);
        }

        byte _preRun;

        public byte PreRun
        {
            get => _preRun;
            set => SetProperty(ref _preRun, value);
        }
    }
}
