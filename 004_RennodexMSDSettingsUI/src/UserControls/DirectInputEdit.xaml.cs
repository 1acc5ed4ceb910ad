/*
 * Keeps a direct-input editing grid in step with an MSConfig. It relabels two grid columns to
 * match the config's DirectInputType and copies the config's DirectInputPresent flag onto the
 * bound DirectInput's Exists. The constructor finds the two columns after InitializeComponent has
 * built the grid. Assigning Config subscribes to its PropertyChanged and runs both setup steps,
 * while assigning DirectInput reruns only the Exists copy. Later config changes are routed by
 * property name to the matching step.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Rennodex.MSD.Settings.UI.Properties;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    /// <summary>
    /// Interaction logic for DirectInputEdit.xaml
    /// </summary>
    public partial class DirectInputEdit
    {
        /// <summary>
        /// A new DirectInput runs SetupDirectInput, so it takes Exists from the current config;
        /// this does nothing until Config is also set.
        /// </summary>
        public static readonly DependencyProperty DirectInputProperty = DependencyProperty.Register("DirectInput", typeof(DirectInput), typeof(DirectInputEdit), new UIPropertyMetadata(null, (d, e) => ((DirectInputEdit)d).SetupDirectInput()));

        public DirectInput DirectInput
        {
            get { return (DirectInput)GetValue(DirectInputProperty); }
            set { SetValue(DirectInputProperty, value); }
        }

        public static readonly DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(MSConfig), typeof(DirectInputEdit), new UIPropertyMetadata(null, ConfigChanged));

        private static void ConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DirectInputEdit)d).OnConfigChanged();
        }

        private void OnConfigChanged()
        {
            var config = Config;
            if (ReferenceEquals(config, null)) return;
            // Removing the handler before adding it means assigning the same config again does not
            // attach the handler twice.
            config.PropertyChanged -= config_PropertyChanged;
            config.PropertyChanged += config_PropertyChanged;

            SetupHeaders();
            SetupDirectInput();
        }

        /// <summary>
        /// A change to the direct-input type only relabels the columns, and a change to presence
        /// only updates Exists.
        /// </summary>
        private void config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DirectInputType")
                SetupHeaders();

            if (e.PropertyName == "DirectInputPresent")
                SetupDirectInput();
        }

        private void SetupHeaders()
        {
            var config = Config;
            if (ReferenceEquals(config, null)) return;

            // Types other than Wire and Cell leave both headers as they are.
            switch (config.DirectInputType)
            {
                case DirectInputType.Wire:
                    _valueColumn.Header = Properties.Resources.WindowSetup_DirectCurrent;
                    _speedColumn.Header = Properties.Resources.WindowSetup_DirectCoilSpeed;
                    break;

                case DirectInputType.Cell:
                    _valueColumn.Header = Properties.Resources.WindowSetup_DirectTemperature;
                    _speedColumn.Header = Properties.Resources.WindowSetup_DirectSpeed;
                    break;
            }
        }

        private void SetupDirectInput()
        {
            var config = Config;
            var directInput = DirectInput;

            // Both values must be set, so whichever of Config and DirectInput is assigned second
            // triggers the copy.
            if (ReferenceEquals(config, null) || ReferenceEquals(directInput, null)) return;

            directInput.Exists = config.DirectInputPresent;
        }

        #region Fields

        private DataGridColumn _speedColumn;
        private DataGridColumn _valueColumn;

        #endregion

        public DirectInputEdit()
        {
            InitializeComponent();

            // Columns are picked by their HeaderStringFormat text, "Speed" or "Value", which is
            // used here as a marker. A column with neither marker is ignored, and a field with no
            // match stays null.
            var columns = dgIso.Columns;
            foreach (var column in columns)
            {
                if (column.HeaderStringFormat == "Speed")
                    _speedColumn = column;
                if (column.HeaderStringFormat == "Value")
                    _valueColumn = column;
            }
        }

        public MSConfig Config
        {
            get { return (MSConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }
    }
}
