/*
 * Starts the configurator as a single instance: RunApp takes a named mutex, repairs broken user
 * settings, sets the UI language and dispatcher hooks for shared helpers, configures logging and
 * then enters the WPF message loop. Run wraps all of this so any exception is reported instead of
 * ending the process. Separately, the startup event checks the license before the windows appear.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using Rennodex.Analytic3.UserControls;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.LiquidChromatograph
{
	/// <summary>Interaction logic for App.xaml</summary>
	public partial class App : Application
	{
		private Mutex _mutex;
		
		private const string ProductName = "ConfiguratorHPLC";

		public void Run()
		{
			try
			{
				RunApp();
			}
			catch (Exception x)
			{
				var message = x.ToString();
				// The full exception text, including its stack trace, is copied to the clipboard,
				// logged and shown; the window title is the caption only when a main window
				// exists.
				Clipboard.SetText(message);
				EventsLogger.Error(this, x, message);
				MessageBox.Show(message, MainWindow == null ? null : MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
		
		private static void CheckSettings(Properties.Settings settings)
		{
			try
			{
				string configPath;
				try
				{
					// Opening the per-user configuration parses the user config file. If it is
					// corrupt, the exception names that file, which is deleted, and the method
					// returns without touching the settings.
					configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
				}
				catch (ConfigurationErrorsException x)
				{
					var filename = x.Filename;
					if (string.IsNullOrEmpty(filename)) return;
					if (!File.Exists(filename)) return;
					File.Delete(filename);
					return;
				}

				try
				{
					// Reading a property makes the settings class load its values; if that throws,
					// the user config file is deleted and the settings are reset to defaults.
					var _ = settings.IsUpgradeRequired;
				}
				catch
				{
					if (File.Exists(configPath)) File.Delete(configPath);
					settings.Reset();
				}
			}
			catch { }
		}
		
		private void ApplicationStartup(object sender, StartupEventArgs e)
		{
			CheckLicense();
		}

		public static void CheckLicense()
		{
			// Only a false result shuts the application down, with exit code 2.
			if (AboutDialog.Check(ProductName, null, null) == false) Current.Shutdown(2);
		}

		private void RunApp()
		{
			_mutex = new Mutex(false, ProductName);
			try
			{
				// A zero timeout tests the named mutex without waiting. If it is held elsewhere,
				// the mutex is disposed and RunApp returns before base.Run, so no window opens.
				if (!_mutex.WaitOne(0))
				{
					_mutex.Dispose();
					return;
				}
			}
			catch
			{
			}

			CheckSettings(Rennodex.LiquidChromatograph.Properties.Settings.Default);

			var lang = XmlLanguage.GetLanguage(CultureHelper.AdjustCulture().Name);
			// Overriding the default for every FrameworkElement makes bindings format values with
			// the adjusted culture instead of the WPF default.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(lang));

			// The panel helpers get a synchronous and an asynchronous way to run actions on this
			// application's dispatcher.
			PanelThreadHelper.InitDispatcher(action => Dispatcher.Invoke(action), action => Dispatcher.BeginInvoke(action));

			EventsLogger.CreateFile = false;

			EventsLogger.AddAuxLogger(new GlobalLogWrapper(10));

			base.Run();
		}
	}
}
