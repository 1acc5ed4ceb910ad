/*
 * A WPF user control that serves as the plugin's configuration tab. It exposes the HSConfig being
 * edited and the tab caption as dependency properties, which PluginUI binds when it builds the tab
 * list. Through ITabControl it reports a fixed Config visibility type, an empty command list and
 * the control's own Visibility.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Periphery.ASHS.UI.Converters;
using Rennodex.PeripheryPlugin.Common;
using Rennodex.Panel.Peripheral.Common.UI;

namespace Rennodex.Periphery.ASHS.UI
{
    /// <summary>
    /// Interaction logic for HSConfigEdit.xaml
    /// </summary>
    public partial class HSConfigEdit : UserControl, ITabControl
    {
        /// <summary>
        /// Both are dependency properties so that bindings set from outside the control can drive
        /// them. Each has a default value of null.
        /// </summary>
        public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register("Config", typeof(HSConfig), typeof(HSConfigEdit), new PropertyMetadata(null));
        public static readonly DependencyProperty TabNameProperty =
            DependencyProperty.Register("TabName", typeof(string), typeof(HSConfigEdit), new PropertyMetadata(null));

        public HSConfigEdit()
        {
            InitializeComponent();
        }


        #region Properties

        /// <summary>
        /// Конфигурация с параметрами шприца
        /// </summary>
        public HSConfig Config
        {
            get { return (HSConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        /// <summary>
        /// This and IsHardwareStartConfigurable are plain CLR properties without change
        /// notification, so bindings will not see later assignments. IsHardwareStartConfigurable
        /// defaults to true.
        /// </summary>
        public bool IsASANMode { get; set; }

        private bool _isHardwareStartConfigurable = true;
        public bool IsHardwareStartConfigurable
        {
            get { return _isHardwareStartConfigurable; }
            set { _isHardwareStartConfigurable = value; }
        }

        #endregion Properties

        #region Interface implementation

        public string TabName 
        {
            get { return (string)GetValue(TabNameProperty); }
            set { SetValue(TabNameProperty, value); }
        }

        /// <summary>
        /// The explicit implementation forwards to UIElement.Visibility, so the interface reports
        /// whatever visibility the control currently has.
        /// </summary>
        Visibility ITabControl.Visibility { get { return Visibility; } }

        public VisibilityType VisibilityType { get { return VisibilityType.Config; } }

        public IEnumerable<IPluginCommand> Commands
        {
            // Returns an empty sequence rather than null, so callers can enumerate it without a
            // check.
            get { return Enumerable.Empty<IPluginCommand>(); }
        }

        public bool IsChecked { get; set; }

        #endregion

    }
}
