/*
 * Exported through MEF as an IMnemoDevice named "O", this WPF control is also an
 * IContainerMnemoDevice. It has no connectors of its own and instead exposes the ChannelPanel held
 * by its hosted panel element. Reading DeviceControl creates a new instance.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Panel.UI.Mnemo.Interfaces;

namespace Rennodex.Panel.UI.Mnemo.Devices
{
    /// <summary>
    /// Interaction logic for ODeviceControl.xaml
    /// </summary>
    [Export(typeof (IMnemoDevice))]
    public partial class ODeviceControl : IMnemoDevice, IContainerMnemoDevice, IMnemoDeviceControl
    {
        private MnemoConnector[] _connectors;

        public const string O_ID = "O";

        public ODeviceControl()
        {
            InitializeComponent();
        }

        string IMnemoDevice.DeviceName
        {
            get { return "O"; }
        }

        IMnemoDeviceControl IMnemoDevice.DeviceControl
        {
            get { return new ODeviceControl(); }
        }

        MnemoConnector[] IMnemoDeviceControl.Connectors
        {
            // Cached empty array, so callers looping over connectors see zero items rather than
            // null.
            get { return _connectors ?? (_connectors = new MnemoConnector[0]); }
        }

        ChannelPanel IContainerMnemoDevice.Panel
        {
            // Read through _hostedPanel on each access, so it reflects whatever panel that element
            // currently holds.
            get { return _hostedPanel.Panel; }
        }
    }
}
