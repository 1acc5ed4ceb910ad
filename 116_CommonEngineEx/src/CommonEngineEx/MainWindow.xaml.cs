/*
 * Ties the main window's size, position and state to Common.Settings in both directions. Changes
 * are written back as soon as they happen, and closing the window saves them with Common.Save. The
 * window is centered only when no settings were loaded. Log updates drive the message flag and the
 * selected tab on Common.Model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Rennodex.Chromatogram.Manager;
using CommonEngineEx.Classes;

namespace CommonEngineEx
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			AddBinding(HeightProperty, "MainWindowHeight");
			AddBinding(WidthProperty, "MainWindowWidth");
			AddBinding(LeftProperty, "MainWindowLeft");
			AddBinding(TopProperty, "MainWindowTop");
			AddBinding(WindowStateProperty, "WindowState");
			if (!Common.Settings.IsLoaded)
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			// When the main chromatograms finish loading, the processing control is refreshed.
			Common.MainChromLoaded = () => processing.Refresh();
		}

		private void AddBinding(DependencyProperty dependencyProperty, string propertyName)
		{
			BindingOperations.SetBinding(this, dependencyProperty, new Binding(propertyName) { Source = Common.Settings, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
		}

		private void WindowClosing(object sender, CancelEventArgs e)
		{
			try
			{
				// Focus is moved away from the control that held it before Save runs, and any
				// failure is ignored so saving still happens.
				btnCalc.Focus();
			}
			catch (Exception)
			{
			}
			Common.Save();
		}

		private void ViewerLog_LogUpdated()
		{
			var haveLogMessages = logViewer.HaveLogMessages;
			Common.Model.IsMessageVisible = haveLogMessages;
			// No messages selects tab 0, and critical messages select tab 3. Other messages leave
			// the tab unchanged.
			if (!haveLogMessages)
				Common.Model.SelectedTabIndex = 0;
			else if (logViewer.HaveCriticalMessages)
				Common.Model.SelectedTabIndex = 3;
		}

	}
}
