/*
 * A WPF control for editing MSD scan settings. Elements in its XAML are tagged with the attached
 * VisibilityType, which ModeNew gathers into static per-type lists while the markup loads. The
 * constructor then binds each list's Visibility to a GUI flag or a Config flag. The Settings and
 * Config dependency properties rebuild an MSDSettingsVerify once both are set. The two buttons
 * either spread CommonData.Gui.ScanTime over the scans of the current ScanType or convert between
 * the normal and special setting forms and report any errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Rennodex.Controls.Common;
using Rennodex.MSD.Settings.UI.Classes;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    /// <summary>
    /// Interaction logic for MSDModeNew.xaml
    /// </summary>
    public partial class MSDModeNew : UserControl
    {
        public MSDModeNew()
        {
            // This must run first: parsing the XAML sets the attached VisibilityType, which fills
            // the lists read below, so binding earlier would find them empty.
            this.InitializeComponent();
            // The lists are static, so they are cleared once bound and each new instance binds
            // only the elements collected by its own InitializeComponent.
            this.ApplyMoreChemicalBindings(ModeNew.GetList(VisibilityType.MoreChemical));
            this.ApplyMore(ModeNew.GetList(VisibilityType.ShowMore));
            this.ApplyAdmin(ModeNew.GetList(VisibilityType.Admin));
            this.ApplyDirectInput(ModeNew.GetList(VisibilityType.DirectInput));
            ModeNew.GetList(VisibilityType.MoreChemical).Clear();
            ModeNew.GetList(VisibilityType.ShowMore).Clear();
            ModeNew.GetList(VisibilityType.Admin).Clear();
            ModeNew.GetList(VisibilityType.DirectInput).Clear();
            // The setters cast the incoming object, so values stored under "ShowMore" must be bool
            // and under "ScanTime" must be double.
            Storage.UniversalStorage.Register("ShowMore", () => CommonData.Gui.ShowMore, a => CommonData.Gui.ShowMore = (bool)a);
            Storage.UniversalStorage.Register("ScanTime", () => CommonData.Gui.ScanTime, a => CommonData.Gui.ScanTime = (double)a);
        }

        private void ApplyDirectInput(IEnumerable<UIElement> uiElements)
        {
            // FindAncestor with AncestorType MSDModeNew resolves Config on the enclosing control
            // itself rather than on the element's DataContext.
            var binding = new Binding("Config.DirectInputPresent")
                              {
                                  RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                                                       {
                                                           AncestorType = typeof(MSDModeNew)
                                                       },
                                  Converter = BoolToVisibility.Instance
                              };
            this.ApplyBinding(uiElements, binding);
        }

        private void ApplyAdmin(IEnumerable<UIElement> uiElements)
        {
            // Same ancestor lookup as ApplyDirectInput, but driven by Config.AdminMode.
            var binding = new Binding("Config.AdminMode")
                              {
                                  RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                                                       {
                                                           AncestorType = typeof(MSDModeNew)
                                                       },
                                  Converter = BoolToVisibility.Instance
                              };
            this.ApplyBinding(uiElements, binding);
        }

        private void ApplyMore(IEnumerable<UIElement> uiElements)
        {
            // The source is the shared CommonData.Gui object, so every instance of this control
            // follows the same ShowMore flag.
            var binding = new Binding("ShowMore")
                              {
                                  Source = CommonData.Gui,
                                  Converter = BoolToVisibility.Instance
                              };
            ApplyBinding(uiElements, binding);
        }

        private void ApplyMoreChemicalBindings(IEnumerable<UIElement> uiElements)
        {
            // The converter receives ShowMore and Config.ChemicalIonisationPresent in that order,
            // so visibility depends on both values at once.
            var multiBinding = new MultiBinding()
                                   {
                                       Converter = BoolToVisibility.Instance
                                   };

            var firstBinding = new Binding("ShowMore")
            {
                Source = CommonData.Gui,
            };

            var secondBinding = new Binding("Config.ChemicalIonisationPresent")
                                    {
                                        RelativeSource =
                                            new RelativeSource(RelativeSourceMode.FindAncestor)
                                                {
                                                    AncestorType = typeof (MSDModeNew),
                                                }
                                    };

            multiBinding.Bindings.Add(firstBinding);
            multiBinding.Bindings.Add(secondBinding);

            this.ApplyBinding(uiElements, multiBinding);
        }

        /// <summary>
        /// One binding object is reused for every element, and SetBinding creates a separate
        /// binding expression for each target.
        /// </summary>
        private void ApplyBinding(IEnumerable<UIElement> uiElements, BindingBase binding)
        {
            foreach (var uiElement in uiElements)
            {
                BindingOperations.SetBinding(uiElement, UIElement.VisibilityProperty, binding);
            }
        }

        /// <summary>
        /// A change to Settings goes to DependencyPropertyChanged, which rebuilds the verifier.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            "Settings", typeof (MSDSettings), typeof (MSDModeNew), new PropertyMetadata(default(MSDSettings), DependencyPropertyChanged));

        /// <summary>
        /// Stays null until both Settings and Config are non-null, and is replaced each time either
        /// property changes after that.
        /// </summary>
        private MSDSettingsVerify _verify;

        public MSDSettings Settings
        {
            get { return (MSDSettings) GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public static readonly DependencyProperty ConfigProperty = DependencyProperty.Register(
            "Config", typeof (MSConfig), typeof (MSDModeNew), new PropertyMetadata(default(MSConfig), DependencyPropertyChanged));

        public MSConfig Config
        {
            get { return (MSConfig) GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        private void CreateVerify()
        {
            var settings = this.Settings;
            var config = this.Config;
            // Either property may be set first, so creation waits for both. If one later becomes
            // null, the previous verifier is kept.
            if (ReferenceEquals(settings, null) || ReferenceEquals(config, null)) return;
            // The sort hooks save the current segment before sorting and queue its restore on the
            // dispatcher, so the restore runs after the pending UI work.
            _verify = new MSDSettingsVerify(settings, config)
                          .InitSortAction(() => this.segmentsEdit.StoreCurrentSegment(), () => this.BeginInvoke(this.segmentsEdit.RestoreCurrentSegment))
                          .InitGuiInvoker(this.BeginInvoke);
        }

        private void BeginInvoke(Action action)
        {
            // Queues the action on the UI thread and returns without waiting for it to run.
            this.Dispatcher.BeginInvoke(action);
        }

        private static void DependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Both Settings and Config register this callback with owner type MSDModeNew, so the
            // cast holds for either property.
            var modeNew = (MSDModeNew) d;
            modeNew.CreateVerify();
        }

        private void ButtonScanTimeClick(object sender, RoutedEventArgs e)
        {
            // Each ScanType recalculates its own data and refreshes its own editor. Any other
            // value does nothing.
            switch (Settings.ScanType)
            {
                case ScanType.Normal:
                    this.SetupScanTime(Settings);
                    // After the lengths are recalculated, each segment's Tag raises a change
                    // notification so the views built on it update. Segments whose Tag is not a
                    // Tag are skipped.
                    foreach (var segment in Settings.Segments)
                    {
                        var tag = segment.Tag as Tag;
                        if (!ReferenceEquals(tag, null))
                        {
                            tag.CallChanged();
                        }
                    }
                    this.segmentsEdit.Refresh();
                    break;
                case ScanType.tSim:
                    this.SetupScanTime(Settings.TSim);
                    this.tsimEdit.Refresh();
                    break;
                case ScanType.China:
                    this.SetupChinaScanTime(Settings.TSimChina);
                    this.tsimEditChina.Refresh();
                    break;
            }
        }

        private void SetupScanTime(TSim tSim)
        {
            foreach (var tSimScan in tSim.Scans)
            {
                // The Scan and ListValue only carry the converted values into SetupLength. The
                // resulting ScanLength is then read back from the same value objects and stored in
                // tSimScan.Length.
                var values = TSimConverter.FromTSimScan(tSimScan).ToArray();
                var scan = new Scan();
                var list = new ListValue();
                list.AddRange(values);
                scan.Range = list;
                TSimConverter.SetupLength(scan.Range, Config, CommonData.Gui.ScanTime);
                tSimScan.Length = values.Select(a => a.ScanLength).ToArray();
            }
        }

        private void SetupChinaScanTime(TSimChina tSimChina)
        {
            // Scans are grouped by overlap. Each RangeSim merges into the first existing group it
            // intersects, or else starts a new group. For example, A, then B overlapping A, then C
            // disjoint from both gives the groups [A+B] and [C].
            var range = tSimChina.Scans.Select(simScan => new RangeSim(simScan)).ToList();
            var list = new List<RangeSim>();
            foreach (var rangeSim in range)
            {
                var last = list.FirstOrDefault(a => a.IsIntersect(rangeSim));
                if (ReferenceEquals(last, null))
                {
                    list.Add(rangeSim);
                }
                else
                {
                    last.Combine(rangeSim);
                }
            }

            foreach (var rangeSim in list)
            {
                // The scan time is split evenly within a group. With ScanTime 1.0 and four scans
                // in a group, each gets 0.25, while a separate single-scan group gets the full
                // 1.0.
                var calcTime = CommonData.Gui.ScanTime / rangeSim.Scans.Count;
                foreach (var tSimScan in rangeSim.Scans)
                {
                    var values = TSimConverter.FromTSimScan(tSimScan).ToArray();
                    var scan = new Scan();
                    var lis = new ListValue();
                    lis.AddRange(values);
                    scan.Range = lis;
                    TSimConverter.SetupLength(scan.Range, Config, calcTime);
                    tSimScan.Length = values.Select(a => a.ScanLength).ToArray();
                }
            }
        }

        /// <summary>
        /// In normal mode every scan of every segment gets the full ScanTime, applied to its Range
        /// in place.
        /// </summary>
        private void SetupScanTime(MSDSettings settings)
        {
            var segments = settings.Segments;
            foreach (var segment in segments)
            {
                var scans = segment.Scans;
                foreach (var scan in scans)
                {
                    TSimConverter.SetupLength(scan.Range, Config, CommonData.Gui.ScanTime);
                }
            }
        }

        private void ButtonConvertClick(object sender, RoutedEventArgs e)
        {
            // A normal setting is converted to the special form. Any other type is converted back
            // to the original form and then marked Normal.
            if (this.Settings.ScanType == ScanType.Normal)
            {
                TSimConverter.ToSpecialMSDSettings(this.Settings, true);
            }
            else
            {
                TSimConverter.ToOriginalMSDSettings(this.Settings, this.Config, true);
                this.Settings.ScanType = ScanType.Normal;
                // Puts the segment editor on the first segment of the converted settings.
                this.segmentsEdit.SelectFirst();
            }
            // Errors are read after either conversion, and each is shown as a "* " line in a
            // single error box.
            var list = this.Settings.Errors;
            if (list.Any())
            {
                var sb = new StringBuilder();
                foreach (var error in list)
                {
                    sb.AppendLine("* " + error);
                }
                MessageBox.Show(sb.ToString(), "МСД: Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Holds the attached VisibilityType property and the registry of elements tagged with it.
    /// </summary>
    public static class ModeNew
    {
        public static readonly DependencyProperty VisibilityTypeProperty = DependencyProperty.RegisterAttached(
            "VisibilityType", typeof (VisibilityType), typeof (ModeNew), new PropertyMetadata(VisibilityType.None, VisibilityTypeChanged));

        /// <summary>
        /// Static and shared by every control instance. Lists are created on demand by GetList and
        /// emptied by the MSDModeNew constructor.
        /// </summary>
        public static Dictionary<VisibilityType, List<UIElement>> _dic = new Dictionary<VisibilityType, List<UIElement>>();

        private static void VisibilityTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (ReferenceEquals(element, null)) return;
            var type = (VisibilityType) e.NewValue;
            // None is the default value and is never collected. Changing an element from one type
            // to another adds it to the new list without removing it from the old one.
            if(type == VisibilityType.None) return;
            GetList(type).Add(element);
        }

        public static void SetVisibilityType(UIElement element, VisibilityType value)
        {
            element.SetValue(VisibilityTypeProperty, value);
        }

        public static VisibilityType GetVisibilityType(UIElement element)
        {
            return (VisibilityType)element.GetValue(VisibilityTypeProperty);
        }

        /// <summary>
        /// Creates and stores an empty list on first request, so callers never get null, even for a
        /// type that no element used.
        /// </summary>
        public static List<UIElement> GetList(VisibilityType visibilityType)
        {
            List<UIElement> result = null;
            if (!_dic.TryGetValue(visibilityType, out result))
            {
                result = new List<UIElement>();
                _dic[visibilityType] = result;
            }
            return result;
        }
    }

    /// <summary>
    /// A one-way converter for comparing a bound value with the converter parameter.
    /// </summary>
    public class EnumToBool : IValueConverter
    {
        private static EnumToBool _instance;
        public static EnumToBool Instance
        {
            // Created lazily on first access and reused afterwards.
            get { return _instance ?? (_instance = new EnumToBool()); }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true only when the value equals the parameter under Equals, so the parameter
            // must have the same type as the value. A bound ScanType.tSim with the parameter
            // ScanType.tSim gives true.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged, so the target never writes back.
            return Binding.DoNothing;
        }
    }
}
