/*
 * Hosts the editor for a ChinaMethod. Setting ChinaMethod builds a ChinaView wrapper, exposed
 * through a notifying ChinaView property for the XAML to bind. TypeIonization and Config are not
 * used by the control itself; their callbacks forward the values into a CollectionConverter taken
 * from the control's resources. Buttons inside templates are wired through the style connector and
 * carry their row in Tag. Clicking one hands the add-scan or add-segment request to the ChinaView
 * that owns that row.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Rennodex.MSD.Settings.UI.Classes;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    public partial class ChinaEdit : global::System.Windows.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector
    {
        public static readonly global::System.Windows.DependencyProperty ChinaMethodProperty;
        public static readonly global::System.Windows.DependencyProperty TypeIonizationProperty;
        public static readonly global::System.Windows.DependencyProperty ConfigProperty;
        /// <summary>
        /// Taken from the control's resources in the constructor. The TypeIonization and Config
        /// callbacks write into it, so it must exist before either property is set.
        /// </summary>
        private Rennodex.MSD.Settings.UI.Classes.CollectionConverter _converter;
        /// <summary>
        /// Current wrapper for ChinaMethod, replaced each time ChinaMethod changes.
        /// </summary>
        private ChinaView _chinaView;
        private global::System.ComponentModel.PropertyChangedEventHandler _propertyChanged;
        
        private bool _contentLoaded;
        
        public ChinaEdit()
        {
            this.InitializeComponent();
            // Looked up after InitializeComponent so the resources declared in the XAML exist. The
            // as cast leaves the field null if the resource is missing or of another type.
            this._converter = this.TryFindResource("CollectionConverter") as Rennodex.MSD.Settings.UI.Classes.CollectionConverter;
        }
        private static void ChinaMethodChanged(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            global::Rennodex.MSD.Settings.UI.UserControls.ChinaEdit source = ((global::Rennodex.MSD.Settings.UI.UserControls.ChinaEdit)(d));
            // The as cast turns a value of another type into null, which clears ChinaView.
            source.OnChinaMethodChanged(e.NewValue as ChinaMethod);
        }
        public ChinaMethod ChinaMethod
        {
            get
            {
                return ((ChinaMethod)(this.GetValue(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.ChinaMethodProperty)));
            }
            set
            {
                this.SetValue(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.ChinaMethodProperty, value);
            }
        }
        private static void TypeIonizationChanged(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            global::Rennodex.MSD.Settings.UI.UserControls.ChinaEdit source = ((global::Rennodex.MSD.Settings.UI.UserControls.ChinaEdit)(d));
            // Unboxing cast: the property is registered as TypeIonization, so NewValue is that
            // enum, starting from default(TypeIonization).
            source._converter.TypeIonization = (TypeIonization)e.NewValue;
        }
        public TypeIonization TypeIonization
        {
            get
            {
                return ((TypeIonization)(this.GetValue(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.TypeIonizationProperty)));
            }
            set
            {
                this.SetValue(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.TypeIonizationProperty, value);
            }
        }
        private static void ConfigChanged(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            global::Rennodex.MSD.Settings.UI.UserControls.ChinaEdit source = ((global::Rennodex.MSD.Settings.UI.UserControls.ChinaEdit)(d));
            // Forwards the configuration to the converter; a null value is passed through as is.
            source._converter.Config = e.NewValue as MSConfig;
        }
        public MSConfig Config
        {
            get
            {
                return ((MSConfig)(this.GetValue(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.ConfigProperty)));
            }
            set
            {
                this.SetValue(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.ConfigProperty, value);
            }
        }
        /// <summary>
        /// A non-null method gets a fresh ChinaView, which rebuilds its grouped item list from the
        /// method's segments. Null leaves no view. The previous view is dropped, not updated.
        /// </summary>
        protected void OnChinaMethodChanged(ChinaMethod chinaMethod)
        {
            ChinaView = ReferenceEquals(chinaMethod, null) ? null : new ChinaView(chinaMethod);
        }
        public Rennodex.MSD.Settings.UI.UserControls.ChinaView ChinaView
        {
            get
            {
                return this._chinaView;
            }
            // Only OnChinaMethodChanged sets this; the PropertyChanged notification lets XAML
            // bound to ChinaView pick up the new instance.
            private set
            {
                this._chinaView = value;
                this.OnPropertyChanged("ChinaView");
            }
        }
        /// <summary>
        /// Same lock-free scheme as TextBoxWithDefaultValue's event: combine or remove on a
        /// snapshot, then publish with CompareExchange and retry if the field changed meanwhile.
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
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate list to a local lets the null check and the call see the same
            // list even if a handler unsubscribes in between.
            global::System.ComponentModel.PropertyChangedEventHandler handler = this._propertyChanged;
            if ((handler != null))
            {
                handler(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The button's Tag carries the row's ScanView, and the work goes to the ChinaView that
        /// owns it. A missing or foreign Tag makes the click a no-op. The direct cast of sender
        /// throws if sender is not a Button.
        /// </summary>
        private void ButtonAddScanClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (ReferenceEquals(button, null)) return;
            ScanView scanView = button.Tag as ScanView;
            if (ReferenceEquals(scanView, null)) return;

            scanView.ChinaView.AddNewScan(scanView);
        }
        /// <summary>
        /// Same pattern as ButtonAddScanClick, but the Tag holds a SegmentView and its ChinaView
        /// inserts a new segment relative to it.
        /// </summary>
        private void ButtonAddSegmentClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (ReferenceEquals(button, null)) return;
            SegmentView segmentView = button.Tag as SegmentView;
            if (ReferenceEquals(segmentView, null)) return;
            
            segmentView.ChinaView.AddNewSegment(segmentView);
        }
        /// <summary>
        /// The _contentLoaded guard makes a repeated call a no-op. LoadComponent parses the XAML
        /// and calls both Connect methods.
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
            global::System.Uri resourceLocater =
                                    new global::System.Uri("/Rennodex.MSD.Settings.UI;component/usercontrols/chinaedit.xaml",
                                                           System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // No named elements or direct event hookups exist for this control, so this only marks
            // the content as loaded.
            this._contentLoaded = true;
        }
        /// <summary>
        /// Called for event hookups inside styles or templates. Id 1 wires the add-scan button; ids
        /// 2 and 3 are two separate buttons that both add a segment.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void global::System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.ButtonAddScanClick);
                    break;
                case 2:
                    ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.ButtonAddSegmentClick);

                    break;
                case 3:
                    ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.ButtonAddSegmentClick);
                    break;
            }
        }
        /// <summary>
        /// ChinaMethod and Config default to null and TypeIonization to its enum default. Each
        /// change goes to the matching static callback.
        /// </summary>
        static ChinaEdit()
        {
            Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.ChinaMethodProperty =
                global::System.Windows.DependencyProperty.Register("ChinaMethod", typeof(ChinaMethod),
                    typeof(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit), new global::System.Windows.PropertyMetadata(null,
                        new global::System.Windows.PropertyChangedCallback(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.ChinaMethodChanged)));
            Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.TypeIonizationProperty =
                global::System.Windows.DependencyProperty.Register("TypeIonization", typeof(TypeIonization),
                    typeof(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit),
                        new global::System.Windows.PropertyMetadata(default(TypeIonization),
                            new global::System.Windows.PropertyChangedCallback(TypeIonizationChanged)));
            Rennodex.MSD.Settings.UI.UserControls.ChinaEdit.ConfigProperty =
                global::System.Windows.DependencyProperty.Register("Config", typeof(MSConfig),
                    typeof(Rennodex.MSD.Settings.UI.UserControls.ChinaEdit),
                        new global::System.Windows.PropertyMetadata(((MSConfig)(null)), new global::System.Windows.PropertyChangedCallback(ConfigChanged)));
        }
    }
}
