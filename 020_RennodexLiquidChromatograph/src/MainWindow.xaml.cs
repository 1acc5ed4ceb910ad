/*
 * Code-behind for the main window, which edits and runs a chromatograph configuration. Lc is
 * loaded lazily from storage, and the user adds, deletes and saves devices through menu items and
 * commands. Connect opens each enabled device connection and then the server. Disconnect closes in
 * the reverse order, saves, and drops Lc so the next read reloads it. Closing the window only
 * hides it unless the notify manager's closing flag is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Rennodex.LiquidChromatograph.Helpers;
using Rennodex.LiquidChromatograph.Properties;
using Rennodex.Analytic3.UserControls;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.Helpers;
using Rennodex.VirtualChromatograph.Wrappers;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Rennodex.LiquidChromatograph
{
	/// <summary>Interaction logic for MainWindow.xaml</summary>
	public partial class MainWindow : INotifyPropertyChanged
	{
		private LC _lc;

		public LC Lc
		{
			// The first read, and the first read after Lc is set to null, loads the configuration
			// from LcStorage.
			get { return _lc ?? (_lc = LcStorage.LoadLc()); }
			set
			{
				// The setter disposes the previous LC. Raising the change makes bindings read the
				// getter again, which reloads the configuration when null was set.
				if (_lc != null) _lc.Dispose();
				_lc = value;
				PropertyChanged.Raise(this, "Lc");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private NotifyManager _manager;

		public MainWindow()
		{
			InitializeComponent();
			_manager = new NotifyManager(this);
			// With autoconnect on the command line, connecting runs in the constructor with null
			// arguments, which the handler does not use.
			if (CommandLine.Autoconnect) CommandConnectExecuted(null, null);
		}

		#region Command Delete
		private void CommandDeleteCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Lc != null
						   && Lc.ServerPm3 != null
						   && !Lc.ServerPm3.IsWorking
				;
		}

		private void CommandDeleteExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// The device to delete is the data context of the element that raised the command, for
			// example a button inside a device's list item.
			var element = e.OriginalSource as FrameworkElement;
			if (element == null) return;
			var lcDevice = element.DataContext as LcDeviceWrapper;
			Lc.LcDevices.Remove(lcDevice);
		}
		#endregion

		#region Command SaveConfig
		private void CommandSaveConfigCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// Reading Lc here triggers the lazy load, so saving is enabled only when the loaded
			// configuration has at least one device.
			e.CanExecute = this.Lc.LcDevices.Count > 0;
		}

		private void CommandSaveConfigExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			LcStorage.SaveLc(Lc);
		}
		#endregion

		#region Command Connect
		private void CommandConnectCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Lc != null
						   && Lc.ServerPm3 != null
						   && !Lc.ServerPm3.IsWorking
				;
		}

		private void CommandConnectExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			{
				// Disabled devices and devices without a connection are skipped. A failing Open is
				// logged and the loop continues, and the server is opened after the loop either
				// way.
				foreach (var device in Lc.LcDevices.Where(d => d.IsEnabled && d.Connection != null))
				{
					try
					{
						device.Connection.Open();
					}
					catch (Exception y)
					{
						EventsLogger.Current.ErrorMessage(this, y, "{AA7490F2-CF2B-4400-8868-DFC58D1C1354}", false);
					}
				}

				Lc.ServerPm3.Open();
			}
		}
		#endregion

		#region Command Disconnect
		private void CommandDisconnectCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Lc != null
						   && Lc.ServerPm3 != null
						   && Lc.ServerPm3.IsWorking
			;
		}

		private void CommandDisconnectExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			{
				// The server closes before the device connections, the reverse of the connect
				// order.
				Lc.ServerPm3.Close();
				foreach (var device in Lc.LcDevices.Where(d => d.IsEnabled && d.Connection != null))
				{
					device.Connection.Close();
				}
			}
			// After saving, setting Lc to null disposes the current instance; the next access
			// reloads the saved configuration.
			LcStorage.SaveLc(Lc);
			Lc = null;
		}
		#endregion

		#region Command About
		private void CommandAboutExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AboutDialog.Show(null, null, null);
		}
		#endregion

		private void WindowClosing(object sender, CancelEventArgs e)
		{
			Settings.Default.Save();

			// Settings are saved on every close attempt. Unless the closing flag is set, the close
			// is cancelled and the window is hidden, so the application keeps running.
			if (!_manager.ClosingFlag)
			{
				e.Cancel = true;
				Visibility = Visibility.Hidden;
				return;
			}
			_manager.Close();
		}

		private void SourceBoxAllowDrag(object sender, DragDropListBox.DragDropListEventArgs e)
		{
			e.CanDo = true;
		}

		private void TargetBoxAllowDrop(object sender, DragDropListBox.DragDropListEventArgs e)
		{
			e.CanDo = true;
		}

		private void AddDeviceClick(object sender, RoutedEventArgs e)
		{
			var menuItem = sender as MenuItem;
			if (menuItem == null) return;

			var lcDevicePlugin = menuItem.Header as ILcDevicePlugin;
			if (lcDevicePlugin == null) return;

			// The menu item's header is the plugin itself, and the new wrapper carries only the
			// plugin's Id.
			var lcDevice = new LcDeviceWrapper { Id = lcDevicePlugin.Id };
			Lc.LcDevices.Add(lcDevice);
		}
	}
}
