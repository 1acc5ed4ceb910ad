using Rennodex.Panel.MelsaNia.Model;
using Rennodex.Panel.Peripheral.Common;

namespace ZensaTia.Peripheral
{
    /// <summary>
    /// Periphery plugin of the ZensaTia autosampler, which works through the MelsaNia chromatograph's
    /// autosampler packets.
    /// </summary>
    public class Plugin : IDirectConnectedPlugin
    {
        public const string ID = "ZensaTia";

        public string Id => ID;

        public string Name => ID;

        public string Icon => null;

        /// <summary>
        /// The autosampler does not announce itself, so it is never matched from incoming data.
        /// </summary>
        public bool CheckSupport(byte[] data)
        {
            return false;
        }

        public IPeripheralDevice GetPeripheralDevice(IPeripheralCommunication communication, string deviceId)
        {
            return new Device(communication, deviceId, Name, AutosamplerType.Injector);
        }

        public IPeripheralSettings GetPeripheralSettings(IPeripheralDevice device)
        {
            return new Settings(device);
        }
    }
}
