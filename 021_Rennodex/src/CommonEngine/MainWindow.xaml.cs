/*
 * Main window of the analysis application. The constructor sets the title from the project type
 * and hides the zero-chromatogram row for most types. It takes the chromatogram from the command
 * line or runs autonomously, and binds window size, position and state to the settings.
 * StartExecuteCalc saves the project and reloads chromatograms on a BackgroundWorker, reporting
 * progress to the UI thread. When loading succeeds, ExecuteCalc hands the plugin data to
 * ProcessEngine. LGCommands.IsBackground marks the busy period, and
 * CommandManager.InvalidateRequerySuggested makes commands re-check it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Rennodex.Analytic3.UserControls;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Rennodex.CommonEngine.Classes;
using Rennodex.CommonEngine.UserControls;
using Res = CommonEngine.Properties.Resources;

namespace Rennodex.CommonEngine
{
	/// <summary>
	///     Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		private readonly bool _autonomicUse;

		public MainWindow()
		{
			// The LGCommands reference is set before InitializeComponent, so it is already
			// available while the XAML is loaded.
			LGCommands.MainWindow = this;
			// ReSharper disable HeuristicUnreachableCode
			InitializeComponent();
			Common.MainMindow = this;
			// Every listed type except LiquidGas2 collapses grdRowZeroChrom to zero height;
			// LiquidGas2 and unknown types keep it.
			switch (Common.TypeOfProject)
			{
				case TypeOfProject.LiquidGas2:
					Title = BuildCaption(Res.MainWindow_MainWindow_Taldavel_Cжиженый_газ_2);
					break;
				case TypeOfProject.Distilation:
				case TypeOfProject.Distillation7169:
					Title = BuildCaption(Res.MainWindow_MainWindow_Taldavel_Дистилляция);
					grdRowZeroChrom.Height = new GridLength(0);
					break;
				case TypeOfProject.DHA:
					Title = BuildCaption(Res.MainWindow_MainWindow_Детальный_углеводородный_анализ_2);
					grdRowZeroChrom.Height = new GridLength(0);
					break;
				case TypeOfProject.Gasoline:
					Title = BuildCaption(Res.MainWindow_MainWindow_Taldavel_Gasoline);
					grdRowZeroChrom.Height = new GridLength(0);
					break;
				case TypeOfProject.Checkup:
					Title = BuildCaption(Res.MainWindow_MainWindow_Taldavel_поверка);
					grdRowZeroChrom.Height = new GridLength(0);
					break;
				default:
					Title = BuildCaption(Res.MainWindow_MainWindow_Неопределившаяся_программа);
					break;
			}
			if (Common.TypeOfProject != TypeOfProject.Gasoline)
			{
				AboutDialog.MakeTrialCaption(this);
			}
			// The window runs autonomously when either the project path or the injection id is
			// missing; only when both are given is the chromatogram info taken from the command
			// line.
			if (string.IsNullOrEmpty(CommandLine.ProjectPath) || string.IsNullOrEmpty(CommandLine.InjectionId))
			{
				_autonomicUse = true;
			}
			else
			{
				Common.Settings.ChromatogramInfo.SetInfo(CommandLine.ProjectPath, CommandLine.InjectionId, null, null);
			}
			// A failed load shuts the application down, and the return stops the rest of the
			// constructor from running.
			if (!_autonomicUse && !Common.Project.LoadChrom())
			{
				MessageBox.Show(this, Res.MainWindow_MainWindow_Ошибка_при_загрузке_хроматограммы, Res.MainWindow_MainWindow_Ошибка_, MessageBoxButton.OK,
					MessageBoxImage.Hand);
				Application.Current.Shutdown(0);
				return;
			}
			if (CommandLine.ExecuteCalc)
			{
				ExecuteCalc();
			}
			// The two-way bindings are attached before Settings.Load is called.
			CommonSettings.AddBinding(this, HeightProperty, Common.Settings, "MainWindowHeight", BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged);
			CommonSettings.AddBinding(this, WidthProperty, Common.Settings, "MainWindowWidth", BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged);
			CommonSettings.AddBinding(this, LeftProperty, Common.Settings, "MainWindowLeft", BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged);
			CommonSettings.AddBinding(this, TopProperty, Common.Settings, "MainWindowTop", BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged);
			CommonSettings.AddBinding(this, WindowStateProperty, Common.Settings, "WindowState", BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged);
			if (!Common.Settings.Load())
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			// ReSharper restore HeuristicUnreachableCode
		}

		/// <summary>
		/// Locks the same SyncRoot that the engine's collection uses, so the Any scan cannot
		/// overlap a change to the collection.
		/// </summary>
		private bool HaveCriticalMessages
		{
			get
			{
				lock (((SynchronizedCollection<Message>)ProcessEngine.Instance.Messages).SyncRoot)
				{
					return ProcessEngine.Instance.Messages.Any(a => a.Type == MessageType.Critical);
				}
			}
		}

		private string BuildCaption(string product)
		{
			return Res.MainWindow_BuildCaption_Taldavel_Аналитик + " (" + product + ")";
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			chromSelector.Select(Common.Settings.ChromatogramInfo);
		}

		public void StartExecuteCalc()
		{
			// ReSharper disable EventExceptionNotDocumented
			Common.Project.Save();
			AsyncRefresh();
			// ReSharper restore EventExceptionNotDocumented
		}

		/// <summary>
		/// Clears old messages, disables the tab control and shows the progress bar before starting
		/// the worker. The bar's maximum is the injection count minus one, so 4 injections give a
		/// maximum of 3.
		/// </summary>
		private void AsyncRefresh()
		{
			LGCommands.IsBackground = true;
			ProcessEngine.Instance.Messages.Clear();
			tab.IsEnabled = false;
			var bgw = new BackgroundWorker();
			bgw.DoWork += BgDoWorkEx;
			bgw.RunWorkerCompleted += BgRunWorkerCompletedEx;
			stackPanelProgressBar.Visibility = Visibility.Visible;
			Pb.Value = 0;
			Pb.Maximum = Common.Settings.ChromatogramInfo.AllInjections.Count() - 1;
			Common.Project.ClearLastError();
			bgw.RunWorkerAsync();
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// The first Error check matters: reading e.Result after the worker threw raises an
		/// exception. The handler is detached around Select so reselecting the current chromatogram
		/// does not run the change handler. A successful load starts ExecuteCalc, which sets
		/// IsBackground again.
		/// </summary>
		private void BgRunWorkerCompletedEx(object sender, RunWorkerCompletedEventArgs e)
		{
			Common.Project.NotifySubscribers();
			tab.IsEnabled = true;
			stackPanelProgressBar.Visibility = Visibility.Hidden;
			LGCommands.IsBackground = false;
			chromSelector.ChromatogramIsChanged -= ChromSelector_OnChromatogramIsChanged;
			chromSelector.Select(Common.Settings.ChromatogramInfo);
			chromSelector.ChromatogramIsChanged += ChromSelector_OnChromatogramIsChanged;
			Common.Project.ClearLastError();
			// проверяем расчетный хром
			if (e.Error != null || !(bool)e.Result)
			{
				MessageBox.Show(this, Res.MainWindow_MainWindow_Ошибка_при_загрузке_хроматограммы, Res.MainWindow_MainWindow_Ошибка_, MessageBoxButton.OK,
					MessageBoxImage.Hand);
			}
			else
			{
				ExecuteCalc();
			}
			CommandManager.InvalidateRequerySuggested();
		}

		public delegate void ProgressDelegate(int i);

		/// <summary>
		/// Runs on the worker thread; Dispatcher.Invoke runs Progress on the UI thread and waits
		/// for it. Progress is 1 after the main chromatogram loads, then a+1 for each
		/// support-chromatogram callback.
		/// </summary>
		private void BgDoWorkEx(object sender, DoWorkEventArgs doWorkEventArgs)
		{
			var loaded = Common.Project.LoadChrom();
			doWorkEventArgs.Result = loaded;
			if (loaded)
			{
				Dispatcher.Invoke(new ProgressDelegate(Progress), 1);
				Common.Project.LoadZeroChrom();
				Common.Project.LoadSupportChrom(a => Dispatcher.Invoke(new ProgressDelegate(Progress), a + 1));
			}
		}

		private void Progress(int i)
		{
			Pb.Value = i;
		}

		public void ExecuteCalc()
		{
			Common.SetInfo(Common.Project.ChromatogramPackage, Common.Settings.ChromatogramInfo.ProjectPath);
			LGCommands.IsBackground = true;
			// For distillation projects, a polynomial calibration with at least two coefficients
			// is replaced by a tabular one using the second coefficient: K = [0, 2.5] becomes a
			// tabular function with K = 2.5.
			if (Common.TypeOfProject == TypeOfProject.Distilation || Common.TypeOfProject == TypeOfProject.Distillation7169)
			{
				foreach (var chromatogram in Common.Project.ChromatogramPackage.GetChromatograms(ChromatogramPurpose.Main, false))
				{
					foreach (var channel in chromatogram.Channels)
					{
						foreach (var peak in channel.Peaks)
						{
							var calibrationFunc = peak.CalibrationFunc as PolynomialCalibrationFunction;
							if (calibrationFunc != null && calibrationFunc.K != null && calibrationFunc.K.Count > 1)
							{
								peak.CalibrationFunc = new TabularCalibrationFunction { K = calibrationFunc.K[1] };
							}
						}
					}
				}
			}
			// LiquidGas2 clears the matrix and object tables before the engine run.
			if (Common.TypeOfProject == TypeOfProject.LiquidGas2)
			{
				Common.Project.PluginData.MatrixTables.Clear();
				Common.Project.PluginData.ObjectTables.Clear();
			}
			ProcessEngine.Instance.RunAsync(Common.Project.PluginData, CalcExecuted);
		}

		/// <summary>
		/// Reports an error only when the engine returned no plugin data or no package;
		/// IsBackground is reset in every case.
		/// </summary>
		private void CalcExecuted(PluginData _pluginData, AggregateException exception, string chromId)
		{
			if (_pluginData == null || _pluginData.Package == null)
			{
				MessageBox.Show(Common.MainMindow, Res.MainWindow_CalcExecuted_ + exception, Res.MainWindow_CalcExecuted_Сообщение, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			LGCommands.IsBackground = false;
			CommandManager.InvalidateRequerySuggested();
		}

		private void WindowClosing(object sender, CancelEventArgs e)
		{
			Common.Settings.Save();
			Common.Project.Save();
		}

		/// <summary>
		/// Preselects the stored zero chromatogram and falls back to the current main chromatogram
		/// when that selection fails. The stored info changes only when the dialog returns true.
		/// </summary>
		public void ChooseZeroChromEx()
		{
			// ReSharper disable EventExceptionNotDocumented
			var wndChrom = new WindowZeroChrom { Owner = this };
			if (!wndChrom.Select(Common.Settings.ZeroChromatogramInfo, false))
			{
				wndChrom.Select(Common.Settings.ChromatogramInfo, true);
			}
			if (wndChrom.ShowDialog() == true)
			{
				Common.Settings.ZeroChromatogramInfo.SetInfo(wndChrom.ProjectPath, wndChrom.SelectedChrom.Path, wndChrom.SelectedChrom.Number.ToString(), wndChrom.TypeOfProject);
			}
			// ReSharper restore EventExceptionNotDocumented
		}

		private void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var tabControl = sender as TabControl;
			if (Common.IsNull(tabControl))
			{
				return;
			}
			var tabItem = tabControl.SelectedItem as TabItem;
			// If the selected tab is missing or collapsed, the first visible tab is selected
			// instead; if none is visible, the selection stays as it is.
			if (Common.IsNull(tabItem) || tabItem.Visibility == Visibility.Collapsed)
			{
				foreach (var item in tabControl.Items)
				{
					var ti = item as TabItem;
					if (!Common.IsNull(ti) && ti.Visibility == Visibility.Visible)
					{
						tabControl.SelectedItem = ti;
						return;
					}
				}
			}
		}

		public void UnLock()
		{
			tabChrom.Visibility = Visibility.Visible;
			Title += Res.MainWindow_UnLock__________Дополнительные_функции_разблокированы____;
		}

		/// <summary>
		/// Only DHA and Gasoline projects reload channel names and refresh the processing view when
		/// the chromatogram changes.
		/// </summary>
		private void ChromSelector_OnChromatogramIsChanged()
		{
			if (Common.TypeOfProject == TypeOfProject.DHA || Common.TypeOfProject == TypeOfProject.Gasoline)
			{
				Common.Project.LoadChannelsName();
				processing.Refresh();
			}
		}
	}
}
