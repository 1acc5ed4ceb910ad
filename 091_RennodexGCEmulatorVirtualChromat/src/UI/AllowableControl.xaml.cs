/*
 * WPF control that turns an enumeration-type ParamInfo into a list of checkable items, one per
 * name, with its position as Index. Setting ParamInfo rebuilds Items through the property-change
 * callback; any other kind of ParamInfo, or null, leaves the list empty. Value is stored as a
 * dependency property with no callback, so changing it does not touch Items.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.Panel.Common;

namespace Rennodex.GCEmulator.VirtualChromatograph.UI
{
    /// <summary>
    /// Логика взаимодействия для AllowableControl.xaml
    /// </summary>
    public partial class AllowableControl : UserControl
    {
        #region Dependency properties

        /// <summary>
        /// Идентифицирует свойство зависимости <see cref="ParamInfoProperty"/>.
        /// </summary>
        public static readonly DependencyProperty ParamInfoProperty =
            DependencyProperty.Register("ParamInfo", typeof(ParamInfo), typeof(AllowableControl), new FrameworkPropertyMetadata(null, ParamInfoChanged));

        /// <summary>
        /// Идентифицирует свойство зависимости <see cref="ValueProperty"/>.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(AllowableControl), new PropertyMetadata(null));

        /// <summary>
        /// Runs on each ParamInfo change, including a change to null.
        /// </summary>
        private static void ParamInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as AllowableControl;

            if (ctrl == null)
            {
                return;
            }

            ctrl.AdjustItems();
        }

        /// <summary>
        /// Свойство зависимости
        /// </summary>
        public ParamInfo ParamInfo
        {
            get { return (ParamInfo)GetValue(ParamInfoProperty); }
            set { SetValue(ParamInfoProperty, value); }
        }

        /// <summary>
        /// Значение
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion

        /// <summary>
        /// Readonly, so Items always returns this one collection and bindings see Clear and Add
        /// through its notifications.
        /// </summary>
        private readonly ObservableCollection<AllowableItem> _items = new ObservableCollection<AllowableItem>();

        public AllowableControl()
        {
            InitializeComponent();
        }

        private void AdjustItems()
        {
            // Old items go first, so switching to null or to a non-enum info leaves nothing
            // behind.
            _items.Clear();

            var enumInfo = ParamInfo as EnumInfo;

            if (enumInfo == null)
            {
                return;
            }

            // Index follows the order of Names, e.g. names A and B give indices 0 and 1.
            for (int i = 0; i < enumInfo.Names.Count; i++)
            {
                // New items start unchecked, so checks made before a ParamInfo change are not
                // kept.
                _items.Add(new AllowableItem() { Description = enumInfo.Names[i], Index = i });
            }
        }

        public ObservableCollection<AllowableItem> Items
        {
            get { return _items; }
        }
    }

    /// <summary>
    /// One entry of the list; each setter goes through SetProperty so bindings get change
    /// notifications.
    /// </summary>
    public class AllowableItem : NotifyPropertyChanged
    {
        private string _description;
        private bool _isChecked;
        private int _index;
        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                SetProperty(ref _description, value);
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }

        /// <summary>
        /// Индекс
        /// </summary>
        public int Index
        {
            get { return _index; }

            set
            {
                SetProperty(ref _index, value);
            }
        }
    }
}
