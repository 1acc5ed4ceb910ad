using System.Windows.Controls;

namespace Rennodex.Panel.UI.Mnemo
{
    /// <summary>A point of a device control where a line of the mnemonic scheme joins it.</summary>
    public class MnemoConnector : Control
    {
    }

    /// <summary>The panel the devices of a channel are placed on.</summary>
    public class ChannelPanel : Canvas
    {
    }

    /// <summary>A control that hosts a channel panel (inside a container device).</summary>
    public class HostedChannelPanel : ContentControl
    {
        public HostedChannelPanel()
        {
            Content = Panel = new ChannelPanel();
        }

        public ChannelPanel Panel { get; private set; }
    }
}
