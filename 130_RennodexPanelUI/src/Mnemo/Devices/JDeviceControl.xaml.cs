/*
 * A WPF control exported via MEF as an IMnemoDevice named "J", matching J_ID. Reading
 * DeviceControl creates a new JDeviceControl whose connectors are gathered into a four-element
 * array on demand.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Panel.UI.Mnemo.Interfaces;

namespace Rennodex.Panel.UI.Mnemo.Devices
{
    /// <summary>
    /// Interaction logic for JDeviceControl.xaml
    /// </summary>
    [Export(typeof (IMnemoDevice))]
    public partial class JDeviceControl : IMnemoDevice, IMnemoDeviceControl
    {
        private MnemoConnector[] _connectors;

        public const string J_ID = "J";

        public JDeviceControl()
        {
            InitializeComponent();
        }

        string IMnemoDevice.DeviceName
        {
            get { return "J"; }
        }

        IMnemoDeviceControl IMnemoDevice.DeviceControl
        {
            get { return new JDeviceControl(); }
        }

        MnemoConnector[] IMnemoDeviceControl.Connectors
        {
            // The array is made once per instance; the ?? stops later reads from allocating and
            // keeps the order connector 1 to 4.
            get { return _connectors ?? (_connectors = new[] {_connector1, _connector2, _connector3, _connector4}); }
        }
    }
}
