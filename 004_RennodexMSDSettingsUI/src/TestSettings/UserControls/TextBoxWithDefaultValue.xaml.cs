/*
 * Edits one nullable number, either an int (Value) or a double (ValueDouble), where null means
 * "use the default" (DefValue or DefValueDouble). TextBoxValue selects which mode is active. The
 * toggle button switches between the default state (checked, value null) and an explicit value.
 * Text bindings go through TextValue and TextValueDouble, which show the default while the value
 * is null. Writing those properties always stores a number. Every value change refreshes the
 * toggle and text box through SetToggleButtonState and raises PropertyChanged for the value and
 * its text form.
 */
namespace TestSettings.UserControls
{
    public partial class TextBoxWithDefaultValue: global::System.Windows.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::System.Windows.Markup.IComponentConnector
    {
        public static readonly global::System.Windows.DependencyProperty DefValueProperty;
        public static readonly global::System.Windows.DependencyProperty DefValueDoubleProperty;
        /// <summary>
        /// Value and ValueDouble default to null in their metadata, so a fresh control starts in
        /// the default state with the toggle checked.
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty ValueProperty;
        public static readonly global::System.Windows.DependencyProperty ValueDoubleProperty;
        /// <summary>
        /// Delegate list behind the PropertyChanged event; the custom add and remove accessors
        /// update it, and OnPropertyChanged reads it.
        /// </summary>
        private global::System.ComponentModel.PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Assigned by Connect while InitializeComponent loads the XAML. SetToggleButtonState and
        /// the event handlers dereference txtInt, txtDouble and tglBtn, so they must only run after
        /// InitializeComponent.
        /// </summary>
        internal global::System.Windows.Controls.TextBox txtInt;
        
        internal global::System.Windows.Controls.TextBox txtDouble;
        
        internal global::System.Windows.Controls.Primitives.ToggleButton tglBtn;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// Bounds passed to MakeInRange when TextValue is set. Min, Max, MinDouble and MaxDouble
        /// are plain properties, so unlike the dependency properties they cannot be the target of a
        /// data binding and raise no change notification.
        /// </summary>
        public int Min { get; set; }
        public int Max { get; set; }
        public int DefValue
        {
            get
            {
                return ((int)(this.GetValue(TestSettings.UserControls.TextBoxWithDefaultValue.DefValueProperty)));
            }
            set
            {
                this.SetValue(TestSettings.UserControls.TextBoxWithDefaultValue.DefValueProperty, value);
            }
        }
        public double MinDouble { get; set; }
        public double MaxDouble { get; set; }
        /// <summary>
        /// Shared change callback for DefValue and DefValueDouble. While a value is null its text
        /// shows the default, so a new default must refresh both text properties.
        /// </summary>
        private static void Changed(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            global::TestSettings.UserControls.TextBoxWithDefaultValue source = ((global::TestSettings.UserControls.TextBoxWithDefaultValue)(d));
            source.DefValueChanged();
        }
        public double DefValueDouble
        {
            get
            {
                return ((double)(this.GetValue(TestSettings.UserControls.TextBoxWithDefaultValue.DefValueDoubleProperty)));
            }
            set
            {
                this.SetValue(TestSettings.UserControls.TextBoxWithDefaultValue.DefValueDoubleProperty, value);
            }
        }
        /// <summary>
        /// Picks the mode the control edits; the constructor sets vInt, and SetToggleButtonState,
        /// TglBtnClick and UserControlLoaded switch on it. As a plain property it re-runs no layout
        /// logic if changed after Loaded.
        /// </summary>
        public TestSettings.UserControls.TextBoxValue TextBoxValue { get; set; }
        /// <summary>
        /// A change that arrives through SetValue or a binding bypasses the CLR setter, so this
        /// callback routes it through Value to update the toggle and raise PropertyChanged. The
        /// setter then writes the same value again, and WPF only calls the callback when the
        /// effective value changes, so this does not recurse.
        /// </summary>
        private static void ValueChanged(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((global::TestSettings.UserControls.TextBoxWithDefaultValue)(d)).Value = ((int?)(e.NewValue));
        }
        public int? Value
        {
            get
            {
                return ((int?)(this.GetValue(TestSettings.UserControls.TextBoxWithDefaultValue.ValueProperty)));
            }
            set
            {
                this.SetValue(TestSettings.UserControls.TextBoxWithDefaultValue.ValueProperty, value);
                // Keeps the toggle state and the text box's enabled state in step with whether the
                // value is null.
                this.SetToggleButtonState();
                this.OnPropertyChanged("Value");
                this.OnPropertyChanged("TextValue");
            }
        }
        private static void ValueDoubleChanged(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((global::TestSettings.UserControls.TextBoxWithDefaultValue)(d)).ValueDouble = ((double?)(e.NewValue));
        }
        public double? ValueDouble
        {
            get
            {
                return ((double?)(this.GetValue(TestSettings.UserControls.TextBoxWithDefaultValue.ValueDoubleProperty)));
            }
            set
            {
                this.SetValue(TestSettings.UserControls.TextBoxWithDefaultValue.ValueDoubleProperty, value);
                this.SetToggleButtonState();
                this.OnPropertyChanged("ValueDouble");
                this.OnPropertyChanged("TextValueDouble");
            }
        }
        /// <summary>
        /// Text form of Value for the int box: a null Value shows DefValue, otherwise the stored
        /// number, both in the invariant culture; e.g. Value null and DefValue 5 gives "5".
        /// </summary>
        public string TextValue
        {
            get
            {
                if ((this.Value.HasValue == false))
                {
                    return this.DefValue.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    return this.Value.Value.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            set
            {
                // Any text written here yields a non-null Value, so typing leaves the default
                // state. The number from ToInt goes through MakeInRange with Min and Max before it
                // is stored.
                this.Value = Rennodex.Controls.Common.Utils.MakeInRange<int>(Rennodex.Controls.Common.Utils.ToInt(value, 0), this.Min, this.Max);
                this.OnPropertyChanged("TextValue");
            }
        }
        
        /// <summary>
        /// Double counterpart of TextValue, reading ValueDouble and DefValueDouble and bounded by
        /// MinDouble and MaxDouble.
        /// </summary>
        public string TextValueDouble
        {
            get
            {
                if ((this.ValueDouble.HasValue == false))
                {
                    return this.DefValueDouble.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    return this.ValueDouble.Value.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            set
            {
                this.ValueDouble = Rennodex.Controls.Common.Utils.MakeInRange<double>(Rennodex.Controls.Common.Utils.ToDouble(value, 0d), this.MinDouble, this.MaxDouble);
                this.OnPropertyChanged("TextValueDouble");
            }
        }
        
        private void DefValueChanged()
        {
            this.OnPropertyChanged("TextValue");
            this.OnPropertyChanged("TextValueDouble");
        }
        public TextBoxWithDefaultValue()
        {
            this.InitializeComponent();
            // Attributes set in the parent XAML are applied after this constructor, so a
            // TextBoxValue given there replaces vInt before Loaded.
            this.TextBoxValue = TestSettings.UserControls.TextBoxValue.vInt;
        }
        /// <summary>
        /// Only the active mode is touched: the toggle is checked exactly when the value is null,
        /// and the text box is enabled only when it holds a number. ReferenceEquals on a nullable
        /// boxes it, and an empty nullable boxes to null, so that test matches HasValue.
        /// </summary>
        private void SetToggleButtonState()
        {
            switch (this.TextBoxValue)
            {
                case TestSettings.UserControls.TextBoxValue.vDouble:
                    this.tglBtn.IsChecked = !(this.ValueDouble.HasValue);
                    this.txtDouble.IsEnabled = !(object.ReferenceEquals(this.ValueDouble, null));
                    break;
                case TestSettings.UserControls.TextBoxValue.vInt:
                    this.tglBtn.IsChecked = !(this.Value.HasValue);
                    this.txtInt.IsEnabled = !(object.ReferenceEquals(this.Value, null));
                    break;
            }
        }
        /// <summary>
        /// Lock-free subscribe: read the current delegate list, build a combined list, and publish
        /// it with CompareExchange only if the field still holds what was read. If another thread
        /// changed it in between, retry with the newer list. Remove works the same way with
        /// Delegate.Remove.
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                global::System.ComponentModel.PropertyChangedEventHandler handler = this._propertyChanged;
                global::System.ComponentModel.PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler;
                    global::System.ComponentModel.PropertyChangedEventHandler handler3 = ((global::System.ComponentModel.PropertyChangedEventHandler)(global::System.Delegate.Combine(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(ref this._propertyChanged, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove
            {
                global::System.ComponentModel.PropertyChangedEventHandler handler = this._propertyChanged;
                global::System.ComponentModel.PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler;
                    global::System.ComponentModel.PropertyChangedEventHandler handler3 = ((global::System.ComponentModel.PropertyChangedEventHandler)(global::System.Delegate.Remove(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(ref this._propertyChanged, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers; with none it does
        /// nothing.
        /// </summary>
        private void OnPropertyChanged(string properyName)
        {
            if ((this._propertyChanged != null))
            {
                this._propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(properyName));
            }
        }
        /// <summary>
        /// ToggleButton flips IsChecked before raising Click, so the new state is read here.
        /// Checked clears the value to null so the default applies. Unchecked seeds the value with
        /// the default: e.g. DefValue 5 gives Value 5, and the box shows "5", enabled and focused
        /// for editing.
        /// </summary>
        private void TglBtnClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            switch (this.TextBoxValue)
            {
                case TestSettings.UserControls.TextBoxValue.vDouble:
                    this.ValueDouble = ((tglBtn.IsChecked == true)) ? default(double?) : this.DefValueDouble;
                    this.txtDouble.Focus();
                    break;
                case TestSettings.UserControls.TextBoxValue.vInt:
                    this.Value = ((tglBtn.IsChecked == true)) ? default(int?) : this.DefValue;
                    this.txtInt.Focus();
                    break;
            }
            // The value setter already raised the active mode's text property; these calls cover
            // both modes regardless of which is active.
            this.OnPropertyChanged("TextValue");
            this.OnPropertyChanged("TextValueDouble");
        }
        /// <summary>
        /// Runs on Loaded, after properties from XAML including TextBoxValue are applied, so the
        /// mode-specific layout is chosen here and not in the constructor. It shows only the active
        /// text box, selects all its text so typing replaces it, and focuses it.
        /// </summary>
        private void UserControlLoaded(object sender, global::System.Windows.RoutedEventArgs e)
        {
            this.SetToggleButtonState();
            switch (this.TextBoxValue)
            {
                case TestSettings.UserControls.TextBoxValue.vDouble:
                    this.txtDouble.Visibility = global::System.Windows.Visibility.Visible;
                    this.txtDouble.Focus();
                    this.txtDouble.SelectionStart = 0;
                    this.txtDouble.SelectionLength = this.txtDouble.Text.Length;
                    this.txtInt.Visibility = global::System.Windows.Visibility.Collapsed;
                    break;
                case TestSettings.UserControls.TextBoxValue.vInt:
                    this.txtDouble.Visibility = global::System.Windows.Visibility.Collapsed;
                    this.txtInt.Visibility = global::System.Windows.Visibility.Visible;
                    this.txtInt.SelectionStart = 0;
                    this.txtInt.SelectionLength = this.txtInt.Text.Length;
                    this.txtInt.Focus();
                    break;
            }
            // Re-announces both values so bindings on Value and ValueDouble re-read them once the
            // control is loaded.
            this.OnPropertyChanged("Value");
            this.OnPropertyChanged("ValueDouble");
        }
        /// <summary>
        /// The _contentLoaded guard makes a repeated call a no-op. LoadComponent parses the XAML
        /// and calls Connect for each wired element.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/Rennodex.MSD.Settings.UI;component/textboxwithdefaultvalue.xaml", global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        /// <summary>
        /// Builds a delegate bound to this instance for the handler method named in the XAML.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Connection ids: 1 hooks the control's Loaded event, 2 and 3 store the int and double
            // text boxes, and 4 stores the toggle and hooks its Click.
            switch (connectionId)
            {
                case 1:
                    ((TestSettings.UserControls.TextBoxWithDefaultValue)(target)).Loaded += new global::System.Windows.RoutedEventHandler(this.UserControlLoaded);
                    return;
                case 2:
                    this.txtInt = ((global::System.Windows.Controls.TextBox)(target));
                    return;
                case 3:
                    this.txtDouble = ((global::System.Windows.Controls.TextBox)(target));
                    return;
                case 4:
                    this.tglBtn = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));

                    this.tglBtn.Click += new global::System.Windows.RoutedEventHandler(this.TglBtnClick);
                    return;
            }
            this._contentLoaded = true;
        }
        /// <summary>
        /// DefValue and DefValueDouble default to 0 and share the Changed callback. Value and
        /// ValueDouble default to null, and each callback reroutes the change through its CLR
        /// setter.
        /// </summary>
        static TextBoxWithDefaultValue()
        {
            TestSettings.UserControls.TextBoxWithDefaultValue.DefValueProperty =
                global::System.Windows.DependencyProperty.Register("DefValue", typeof(int),
                    typeof(TestSettings.UserControls.TextBoxWithDefaultValue),
                        new global::System.Windows.UIPropertyMetadata(((int)(0)),
                            new global::System.Windows.PropertyChangedCallback(TestSettings.UserControls.TextBoxWithDefaultValue.Changed)));
            TestSettings.UserControls.TextBoxWithDefaultValue.DefValueDoubleProperty =
                global::System.Windows.DependencyProperty.Register("DefValueDouble", typeof(double),
                    typeof(TestSettings.UserControls.TextBoxWithDefaultValue),
                        new global::System.Windows.UIPropertyMetadata(((double)(0d)),
                            new global::System.Windows.PropertyChangedCallback(TestSettings.UserControls.TextBoxWithDefaultValue.Changed)));
            TestSettings.UserControls.TextBoxWithDefaultValue.ValueProperty =
                global::System.Windows.DependencyProperty.Register("Value", typeof(int?),
                    typeof(TestSettings.UserControls.TextBoxWithDefaultValue),
                        new global::System.Windows.PropertyMetadata(((int?)(null)),
                            new global::System.Windows.PropertyChangedCallback(TestSettings.UserControls.TextBoxWithDefaultValue.ValueChanged)));
            TestSettings.UserControls.TextBoxWithDefaultValue.ValueDoubleProperty =
                global::System.Windows.DependencyProperty.Register("ValueDouble", typeof(double?),
                    typeof(TestSettings.UserControls.TextBoxWithDefaultValue),
                        new global::System.Windows.PropertyMetadata(((double?)(null)),
                            new global::System.Windows.PropertyChangedCallback(TestSettings.UserControls.TextBoxWithDefaultValue.ValueDoubleChanged)));
        }
    }
}
