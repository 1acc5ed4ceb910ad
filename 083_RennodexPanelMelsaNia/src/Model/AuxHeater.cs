/*
 * Wraps one auxiliary heater as a named device. The constructor picks the heater channel from the
 * device number and exposes that heater as the device's only part, and Dispose disposes the heater
 * along with the device. The packet and transfer members return null.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Model
{
    internal class AuxHeater : NotifyPropertyChanged, INamedDevice, IConfigDevice, IModeDevice
    {
        public const string HeaterPropertyName = "Heater";

        private Heater _heater;

        public AuxHeater(Instrument instrument, int number, InstrumentSettings settings)
        {
            Number = number;
            // Number 1 selects Aux1 and 2 selects Aux2. Any other number, such as 0 or 3, falls
            // through to PreRun.
            Heater = new Heater(number switch
            {
                1 => Heaters.Aux1,
                2 => Heaters.Aux2,
                _ => Heaters.PreRun
            }, instrument, settings);

            FlatParams = new FlatParams(this, instrument);
        }

        public void Dispose()
        {
            Heater.Dispose();
        }

        public IEnumerable<IPacket> Packets => null;

        public FlatParams FlatParams { get; private set; }

        public IEnumerable<IDevicePart> DeviceParts
        {
            get
            {
                yield return _heater;
            }
        }

        public bool IsReady => true;

        public IEnumerable<IPacket> TransferConfig() => null;

        public IEnumerable<IPacket> TransferMode() => null;

        public string Id => "AuxHeater";

        public int Number { get; private set; }

        public Heater Heater { get => _heater; set => SetProperty(ref _heater, value, HeaterPropertyName); }
    }
}
