/*
 * Code-behind for the main virtual chromatograph control: it wires WPF command handlers and UI
 * events to the shared Chromatograph.Instance and to the persisted Properties.Settings.Default.
 * Devices are added by dragging device descriptions into the main list, saved to and loaded from
 * .vcc files, and removed or resent from that list. Start and Stop switch the communication
 * manager on and off, while the analysis commands only raise EventBus events and are enabled only
 * while communication runs. A search popup fills Devices with units found by Pm3Searcher on a
 * worker thread; picking one stops communication, imports from it and restarts, with UI changes
 * marshalled back through PanelThreadHelper.Invoke.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.SimplePM3.Helpers;
using Microsoft.Win32;

namespace Rennodex.GCEmulator.VirtualChromatograph.UI
{
    /// <summary>
    /// Логика взаимодействия для VirtualChromatographControl.xaml
    /// </summary>
    public partial class VirtualChromatographControl : UserControl
    {
        /// <summary>
        /// UpgradeSettings runs before anything reads the settings. Devices is created before
        /// InitializeComponent so that XAML bindings to it find a collection; the property raises
        /// no change notice, so a later replacement would go unseen.
        /// </summary>
        public VirtualChromatographControl()
        {
            UpgradeSettings();
            Devices = new ObservableCollection<ConnectionParameters>();
            InitializeComponent(); 
        }

        #region Private methods
        /// <summary>
        /// http://social.msdn.microsoft.com/forums/ru-ru/vsexpressvcs/thread/fd3669d7-a4e9-48f7-88fc-2e927027edaa
        /// </summary>
        private static void UpgradeSettings()
        {
            // IsUpgradeRequired defaults to True, so the first run with a fresh user settings
            // store calls Upgrade, which copies values saved by a previous version. Clearing the
            // flag and saving keeps this to a single run.
            Properties.Settings s = Properties.Settings.Default;

            if (s.IsUpgradeRequired)
            {
                s.Upgrade();

                s.IsUpgradeRequired = false;

                s.Save();
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Connection candidates shown in the search popup; SearchPopupOpened fills it and an
        /// import clears it afterwards.
        /// </summary>
        public ObservableCollection<ConnectionParameters> Devices { get; private set; }
        #endregion

        #region DragnDroop
        /// <summary>
        /// Можно перетаскивать из списка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SourceBoxAllowDrag(object sender, DragDropListBox.DragDropListEventArgs e)
        {
            e.CanDo = true;
        }
        /// <summary>
        /// Можно перетаскивать в основной список
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetBoxAllowDrop(object sender, DragDropListBox.DragDropListEventArgs e)
        {
            e.CanDo = true;
        }

        /// <summary>
        /// Перетаскивание завершено
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetBoxDropComplited(object sender, DragDropListBox.DragDropListEventArgs e)
        {
            // Only a DeviceInfoWrapper creates a device here, and that device is numbered 0 rather
            // than by the counting in SourceCheckDragData.
            DeviceInfoWrapper info = e.DragItem as DeviceInfoWrapper;
            if (info != null)
            { 
                var device = new Device(info, 0);
                Chromatograph.Instance.Devices.Add(device);
            }
        }

        /// <summary>
        /// Проверка перетаскиваемого
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SourceCheckDragData(object sender, DragDropListBox.DragDropListEventArgs e)
        {
            var info = e.DragItem as DeviceInfoWrapper;
            if (info == null)
                return;

            // Numbers a new device one past the highest Id.Number among devices of the same name.
            // With numbers 1 and 3 present it gets 4, and with none it gets 1; gaps are not
            // refilled.
            var devices = Chromatograph.Instance.Devices.Where(d => d.Name == info.DeviceInfo.Name).ToArray();
            var maxNumber = devices.Any()
                ? devices.Max(d => d.Id.Number)
                : 0;
            maxNumber++;
            e.DragItem = new Device(info, maxNumber);
        }
        #endregion

        #region Show/hide columns
        /// <summary>
        /// Can save as
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandSaveAsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Save as
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandSaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only an explicit false from the dialog cancels. After the file is written, its path
            // becomes LastLoaded, which lets the Save command target it; SaveSettings persists it
            // when the window closes.
            var dialog = new SaveFileDialog { Filter = @"*.vcc|*.vcc", DefaultExt = ".vcc" };
            bool? result = dialog.ShowDialog();
            if (result == false) return;

            Chromatograph.Instance.Serialize(dialog.FileName);
            Properties.Settings.Default.LastLoaded = dialog.FileName;
        }
        /// <summary>
        /// Can save
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandSaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save needs both unsaved changes and a known file. LastLoaded is empty by default, so
            // until a Save As or Load has run, only Save As is available.
            e.CanExecute = Chromatograph.Instance.IsChanged &&
                !string.IsNullOrEmpty(Properties.Settings.Default.LastLoaded);
        }
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandSaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Chromatograph.Instance.Serialize(Properties.Settings.Default.LastLoaded);
        }
        /// <summary>
        /// Can load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandLoadCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandLoadExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = @"*.vcc|*.vcc", DefaultExt = ".vcc" };
            bool? result = dialog.ShowDialog();
            if (result == false) return;

            // LastLoaded is updated only after Deserialize returns, so a load that throws leaves
            // the previous path in place.
            Chromatograph.Instance.Deserialize(dialog.FileName);
            Properties.Settings.Default.LastLoaded = dialog.FileName;
        }
        /// <summary>
        /// Can start
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandStartCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Start is enabled only while communication is stopped and the TCP port is free. The
            // port comes from CommandLine.GcPort when set, and otherwise from the GcPort setting
            // (default 2010), the same choice PortConverter shows.
            e.CanExecute = !Chromatograph.Instance.CommunicationManager.IsWorking &&
                NetworkUtils.CheckAvailableTcpServerPort(CommandLine.GcPort.HasValue
                                                             ? CommandLine.GcPort.GetValueOrDefault()
                                                             : Properties.Settings.Default.GcPort);
        }
        /// <summary>
        /// Start
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommanStarExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Chromatograph.Instance.Start();
        }
        /// <summary>
        /// Can stop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandStopCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Chromatograph.Instance.CommunicationManager.IsWorking;
        }
        /// <summary>
        /// Stop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandStopExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Chromatograph.Instance.Stop();
        }
        /// <summary>
        /// Can delete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandDeleteDeviceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Chromatograph.Instance.Devices.Count > 0;
        }
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandDeleteDeviceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Removes just the Device bound to the ListBoxItem that raised the command. From any
            // other source it does nothing, even though CanExecute checks only that some device
            // exists.
            var lbi = e.OriginalSource as ListBoxItem;
            if (lbi == null) return;
            var device = lbi.DataContext as Device;
            if (device == null) return;
            Chromatograph.Instance.RemoveDevice(device, true);
        }
        /// <summary>
        /// Start programm
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VirtualChromatographLoaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current == null)
                return;

            // Detaching first keeps a single SaveSettings subscription when Loaded fires more than
            // once, as it can when the control is re-added to the visual tree.
            Application.Current.MainWindow.Closing -= SaveSettings;
            Application.Current.MainWindow.Closing += SaveSettings;
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveSettings(object sender, CancelEventArgs e)
        {
            // Persists all user settings, including LastLoaded, when the main window closes,
            // without cancelling the close.
            Properties.Settings.Default.Save();
        }
        #endregion

        #region Programmable params
        /// <summary>
        /// Toggles the shared popup. Clicking the button whose DataContext it already shows
        /// detaches the popup, while any other button retargets it to that button's parameter and
        /// opens it. Handled stays false so the click keeps routing.
        /// </summary>
        private void ProgButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = false;

            if (ProgPopUp.DataContext == ((Button)sender).DataContext)
            {
                ProgPopUp.DataContext = null;
                ProgPopUp.PlacementTarget = null;
            }
            else
            {
                ProgPopUp.DataContext = ((Button)sender).DataContext;
                ProgPopUp.PlacementTarget = (Button)sender;
                ProgPopUp.IsOpen = true;
            }
        }

        private void GripDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Resizes the popup by the grip's drag and clamps the result to its minimums: a Width
            // of 300 with a change of -150 gives 150, which is raised to a MinWidth of 200.
            double yadjust = ProgPopUp.Height + e.VerticalChange;
            double xadjust = ProgPopUp.Width + e.HorizontalChange;
            if (xadjust < ProgPopUp.MinWidth)
                xadjust = ProgPopUp.MinWidth;
            if (yadjust < ProgPopUp.MinHeight)
                yadjust = ProgPopUp.MinHeight;
            ProgPopUp.Width = xadjust;
            ProgPopUp.Height = yadjust;
        }

        /// <summary>
        /// Clearing the DataContext on close means the next click on the same button opens the
        /// popup again instead of taking the detach branch in ProgButtonClick.
        /// </summary>
        private void ProgPopUpClosed(object sender, EventArgs e)
        {
            ((Popup)sender).DataContext = null;
        }

        #endregion

        #region Start/Stop analysys
        /// <summary>
        /// Can start analysis
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandStartAnalysisCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Analysis can be started and stopped only while communication runs. Both commands
            // just raise a named EventBus event with Value 1 for whatever listens.
            e.CanExecute = Chromatograph.Instance.CommunicationManager.IsWorking;
        }
        /// <summary>
        /// Start analysis
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandStartAnalysisExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            EventBus.RaiseEvent(new EventBundle { Name="Start", Value = 1 });
        }
        /// <summary>
        /// Can stop analysis
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandStopAnalysisCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Chromatograph.Instance.CommunicationManager.IsWorking;
        }
        /// <summary>
        /// Stop analysis
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandStopAnalysisExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            EventBus.RaiseEvent(new EventBundle { Name = "Stop", Value = 1 });

        }


        #endregion

        #region Searche and import
        private void SearchPopupOpened(object sender, EventArgs e)
        {
            Devices.Clear();
            // Each opening starts from a fixed default entry and then searches on a worker thread.
            // Each result is added on the UI thread through Invoke and skipped when its Address
            // already appears, so the default is not listed twice.
            Devices.Add(new ConnectionParameters { Address = BitConverter.ToUInt32(IPAddress.Parse("192.168.127.2").GetAddressBytes(), 0), Port = 4242, PluginId = "PM3" });
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                Pm3Searcher.Search(parameters => PanelThreadHelper.Invoke(() =>
                {
                    if (Devices.Any(d => d.Address == parameters.Address))
                        return;

                    Devices.Add(parameters);
                }), DeviceType.Pm3App, false);

            });
        }

        private void DeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a newly selected item starts an import; a deselection adds nothing and returns
            // here.
            if (e.AddedItems == null || e.AddedItems.Count == 0) return;

            // The import runs on a worker thread. The popup is closed and the control disabled on
            // the UI thread, communication is stopped, and the import is awaited. Communication
            // then restarts, and the control is re-enabled with the candidate list cleared.
            PanelThreadHelper.QueueUserWorkItem(() =>
                                                    {

                                                        PanelThreadHelper.Invoke(() =>
                                                                                     {
                                                                                         PopDevices.IsOpen = false;
                                                                                         IsEnabled = false;
                                                                                     });

                                                        // The first ConnectionParameters among the added
                                                        // items is used, and items of other types are
                                                        // ignored.
                                                        ConnectionParameters parameters = e.AddedItems.OfType<ConnectionParameters>().FirstOrDefault();
                                                        if (parameters == null)
                                                            return;


                                                        // The Stop and Start handlers ignore their
                                                        // arguments, so they are called here directly with
                                                        // nulls from the worker thread rather than through
                                                        // the command system.
                                                        CommandStopExecuted(null, null);
                                                        try
                                                        {
                                                            EventsLogger.Info(this, "Начинаем импорт {0}", new IPAddress(parameters.Address));
                                                            // WaitOne blocks this worker thread until the handle
                                                            // returned by Import is signalled, so the restart
                                                            // below waits for the import to end.
                                                            Chromatograph.Instance.Import(parameters).WaitOne();
                                                            EventsLogger.Info(this, "Импорт {0} закончен", new IPAddress(parameters.Address));
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Console.WriteLine(ex);
                                                            // An import failure is written out, and the restart
                                                            // and re-enabling below still run.
                                                        }
                                                        CommanStarExecuted(null, null);

                                                        PanelThreadHelper.Invoke(() =>
                                                        {
                                                            IsEnabled = true;
                                                            // Clearing the candidates leaves the popup empty
                                                            // until it is opened and searched again.
                                                            Devices.Clear();
                                                        });
                                                    });
        }
        #endregion

        #region Remove devices
        private void CommandRemoveDeviceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandRemoveDeviceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Each of the 1000 passes removes, on the UI thread, every Device currently in
            // LsDevices, then calls SendAllParams(null) from the worker thread, so the send
            // happens 1000 times.
            PanelThreadHelper.QueueUserWorkItem(() =>
                                        {
                                            // Несколько раз, т.к. очередность выполнения CanExecuteRoutedEventHandler-ов не определена
                                            for (int i = 0; i < 1000; i++)
                                            {
                                                PanelThreadHelper.Invoke(() =>
                                                {
                                                    // ToArray copies the items before removal so that
                                                    // the loop does not enumerate a collection that
                                                    // RemoveDevice may change.
                                                    foreach (var device in LsDevices.Items.OfType<Device>().ToArray())
                                                        Chromatograph.Instance.RemoveDevice(device, false);
                                                });
                                                Chromatograph.Instance.SendAllParams(null);
                                            }
                                        });
        }
        #endregion


        #region Resend
        private void CommandResendDeviceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // LsDevices is null-checked because CanExecute can be queried before the XAML has
            // assigned the named element.
            e.CanExecute = LsDevices != null && LsDevices.SelectedItems.OfType<object>().Any();
        }

        private void CommandResendDeviceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var device in LsDevices.SelectedItems.OfType<Device>())
            {
                // SendAllParams(null) is called once per selected Device, so two selected devices
                // send the full parameter set twice; selected items of other types are skipped.
                Chromatograph.Instance.SendAllParams(null);
            }
        }
        #endregion
    }
}
