/*
 * Exported through MEF as an IMnemoDevice, this WPF control reports MV_ID as its name. It serves
 * as a factory for new MvDeviceControl copies, each lazily packing its four connector fields into
 * a cached array.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Panel.UI.Mnemo.Interfaces;

namespace Rennodex.Panel.UI.Mnemo.Devices
{
    /// <summary>
    /// Interaction logic for MvDeviceControl.xaml
    /// </summary>
    [Export(typeof (IMnemoDevice))]
    public partial class MvDeviceControl : IMnemoDevice, IMnemoDeviceControl
    {
        private MnemoConnector[] _connectors;

        public const string MV_ID = "MV";

        public MvDeviceControl()
        {
            InitializeComponent();
        }

        string IMnemoDevice.DeviceName
        {
            get { return MV_ID; }
        }

        IMnemoDeviceControl IMnemoDevice.DeviceControl
        {
            // A fresh control on every read, so each device placed from this factory owns separate
            // connectors and visual state.
            get { return new MvDeviceControl(); }
        }

        MnemoConnector[] IMnemoDeviceControl.Connectors
        {
            get { return _connectors ?? (_connectors = new[] {_connector1, _connector2, _connector3, _connector4}); }
        }
    }
}
