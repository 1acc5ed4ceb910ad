/*
 * Editable combo box for a nullable double. NullValueToString maps null to a placeholder string
 * from resources and maps that exact string back to null. Any other text is parsed and clamped as
 * in DoubleValidationConverter. DefValues offers the placeholder as its one entry, and pressing
 * Enter pushes the typed text to its binding source.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Rennodex.MSD.Settings.UI;

namespace TestSettings.UserControls
{
    public class NullValueToString : DoubleValidationConverter
    {
        public static string DefValue = Rennodex.MSD.Settings.UI.Properties.Resources.NullValueToString_DefValue;

        public override object Convert(object value, System.Type targetType, object parameter,
                                       System.Globalization.CultureInfo culture)
        {
            // Unlike the base converter, this ignores MaxDigits and shows the full
            // invariant-culture value.
            OldValue = value == null ? DefValue : ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return OldValue;
        }

        public override object ConvertBack(object value, System.Type targetType, object parameter,
                                           System.Globalization.CultureInfo culture)
        {
            PrepereConvertBack((string)value);
            double? res = null;
            // Text equal to the placeholder yields null without parsing, so it never triggers a
            // not-a-number message.
            if (CurValue != DefValue)
            {
                res = GetValue(CurValue, Min);
                res = MakeInRange(res.Value);
            }
            // Recording the typed text stops the same text from raising a message again on the
            // next conversion.
            OldValue = CurValue;
            return res;
        }
    }

    /// <summary>
    /// Interaction logic for ComboBoxWithNull.xaml
    /// </summary>
    public partial class ComboBoxWithNull : INotifyPropertyChanged
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public ObservableCollection<string> DefValues { get; set; }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(ComboBoxWithNull), new PropertyMetadata(null, ValueChanged));

        /// <summary>
        /// Re-assigns through the CLR setter so that changes made directly on the dependency
        /// property, such as by bindings, also raise PropertyChanged. This does not loop, because
        /// WPF calls the callback only when the value actually changes.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComboBoxWithNull)d).Value = (double?)e.NewValue;
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                OnPropertyChanged("Value");
            }
        }

        public ComboBoxWithNull()
        {
            InitializeComponent();
            // Assigned after InitializeComponent and without a PropertyChanged notification.
            DefValues = new ObservableCollection<string> { NullValueToString.DefValue };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            cmbBox.Focus();
        }

        private void CmbBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var cmb = (ComboBox)sender;
            // Enter commits the text at once through the Text binding; the expression is null when
            // Text is not bound.
            if (e.Key == Key.Return)
            {
                var expression = cmb.GetBindingExpression(System.Windows.Controls.ComboBox.TextProperty);
                if (expression != null) expression.UpdateSource();
            }
        }
    }
}
