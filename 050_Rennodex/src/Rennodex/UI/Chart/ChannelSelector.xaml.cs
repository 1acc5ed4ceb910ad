/*
 * Exposes a channel list, a selected item and a SelectedOnly flag as dependency properties, the
 * last two binding two-way by default. A double-click toggles SelectedOnly, and choosing a
 * different item clears it again, so the flag lasts only until the selection next changes.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Rennodex.UI.Chart
{
    public partial class ChannelSelector
    {
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(typeof(ChannelSelector));

        /// <summary>
        /// AddOwner reuses the Selector property. The callback runs only when the value actually
        /// changes, for example when switching from one channel to another, and then resets
        /// SelectedOnly to false.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = Selector.SelectedItemProperty.AddOwner(typeof(ChannelSelector), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, e) =>
                { ((ChannelSelector)o).SelectedOnly = false; }));

        public static readonly DependencyProperty SelectedOnlyProperty = DependencyProperty.Register("SelectedOnly", 
            typeof(bool), typeof(ChannelSelector), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ChannelSelector()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool SelectedOnly
        {
            get { return (bool)GetValue(SelectedOnlyProperty); }
            set { SetValue(SelectedOnlyProperty, value); }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops handlers further up the routed path from also
            // reacting to the same double-click.
            e.Handled = true;
            SelectedOnly = !SelectedOnly;
        }
    }
}
