using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    public partial class PEDevice
    {
        /// <summary>
        /// Frames go out over the device's peripheral channel.
        /// </summary>
        private PanelConnectionWrapper CreateWrapper()
        {
            return new PanelConnectionWrapper(Communication.Channel.SendData);
        }
    }
}
