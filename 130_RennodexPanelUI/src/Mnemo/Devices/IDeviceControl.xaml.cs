/*
 * Exported through MEF as an IMnemoDevice, this WPF control names itself "I", the same value as
 * I_ID. It returns a new instance of itself as its device control, and that instance exposes four
 * connectors.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Panel.UI.Mnemo.Interfaces;

namespace Rennodex.Panel.UI.Mnemo.Devices
{
    /// <summary>
    /// Interaction logic for IDeviceControl.xaml
    /// </summary>
    [Export(typeof (IMnemoDevice))]
    public partial class IDeviceControl : IMnemoDevice, IMnemoDeviceControl
    {
        private MnemoConnector[] _connectors;

        public const string I_ID = "I";

        public IDeviceControl()
        {
            InitializeComponent();
        }

        string IMnemoDevice.DeviceName
        {
            get { return "I"; }
        }

        IMnemoDeviceControl IMnemoDevice.DeviceControl
        {
            // A new control per read keeps each placed device's connector array separate from the
            // exported instance and from other placements.
            get { return new IDeviceControl(); }
        }

        MnemoConnector[] IMnemoDeviceControl.Connectors
        {
            get { return _connectors ?? (_connectors = new[] { _connector1, _connector2, _connector3, _connector4 }); }
        }
    }
}
