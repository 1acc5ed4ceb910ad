/*
 * A WPF helper that runs actions on the application's dispatcher, or inline when no Application
 * existed when the type was first used. It sets up, tracks and closes windows through the shared
 * ShownWindows list and three attached properties (modal, extension, dialog result). It wraps
 * message boxes and file dialogs, with a set-once delegate that can replace the built-in message
 * box. It turns bitmaps and XAML text into WPF images and cached brushes, walks visual trees and
 * measures DataGrid cells. Windows must go through Show, ShowDialog or ShowExtensionDialog, which
 * call SetupWindow and then AddToShown, so that Shift+Esc and the close-all methods reach them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Rennodex.Analytic31.CommonClasses.Properties;
using Microsoft.Win32;
using Binding = System.Windows.Data.Binding;
using BitmapEncoder=System.Windows.Media.Imaging.BitmapEncoder;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Rennodex.Analytic31.CommonClasses
{
    [SuppressMessage("ReSharper", "ExceptionNotDocumented")]
    [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
    public static class GuiUtils
    {
        /// <summary>
        /// IsProjectsViewWindowOpen compares this exact string against the Tag of each tracked
        /// window, so a window counts only if it went through AddToShown and its Tag equals this
        /// text.
        /// </summary>
        public const string ProjectsViewWindowTag = "ProjectsViewWindow";
        /// <summary>
        /// The threshold ratio that MakeContrastColor enforces against a white background.
        /// </summary>
        public const double MinContrast = 3.5;
        /// <summary>
        /// Captured once in the static constructor and never reassigned. When it is null, every
        /// invoke helper below runs the action inline on the caller's thread.
        /// </summary>
        private static readonly Dispatcher Dispatcher;
	    /// <summary>
	    /// Filled by AddToShown and pruned by each window's Closed handler. The close-all methods
	    /// iterate an array copy, because Close fires that handler and removes entries during the
	    /// loop.
	    /// </summary>
	    private static readonly List<Window> ShownWindows = new List<Window>();
	    
        /// <summary>
        /// ShowDialog sets this to true, while Show and ShowExtensionDialog set it to false.
        /// CloseAllModalWindows selects windows by it, and the default is false.
        /// </summary>
        [Localizable(false)]
        public static readonly DependencyProperty IsModalProperty =
		    DependencyProperty.RegisterAttached("IsModal", typeof(bool), typeof(GuiUtils), new PropertyMetadata(false));

        /// <summary>
        /// Only ShowExtensionDialog sets this to true. ActivateExtensionDialog and
        /// CloseAllExtensionWindows select windows by it.
        /// </summary>
        [Localizable(false)]
        public static readonly DependencyProperty IsExtensionProperty =
            DependencyProperty.RegisterAttached("IsExtension", typeof(bool), typeof(GuiUtils), new PropertyMetadata(false));

        /// <summary>
        /// A nullable result for non-modal extension windows. The value stored with SetDialogResult
        /// before closing is passed to the ShowExtensionDialog callback, and it stays null if never
        /// set.
        /// </summary>
        [Localizable(false)]
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(GuiUtils), new PropertyMetadata(default(bool?)));

        /// <summary>
        /// The caption used by every Show*MessageBox shortcut. It is a public mutable field, so
        /// reassigning it changes the caption of all later boxes.
        /// </summary>
        public static string Program = Resources.GuiUtils_Program_Аналитик_31;

        /// <summary>
        /// This runs on the first use of GuiUtils. Because Dispatcher is readonly, a first use
        /// before an Application exists leaves it null for good, and all later calls then run
        /// inline even after the application starts.
        /// </summary>
        static GuiUtils()
        {
            var application = Application.Current;
	        if (application == null) return;
            Dispatcher = application.Dispatcher;
        }

        /// <summary>
        /// Переводит изображение  формата System.Drawing.Bitmap в класс ImageSource
        /// </summary>
        public static ImageSource BitmapToImageSource(Bitmap src)
        {
            // The bitmap is encoded as PNG into memory and decoded into a BitmapImage. For a null
            // source or a failure, an empty BitmapImage is returned rather than null, and the
            // exception is logged.
            var image = new BitmapImage();
            if (!src.IsNull())
            {
                try
                {
                    var ms = new MemoryStream();
                    src.Save(ms, ImageFormat.Png);
                    image.BeginInit();
                    // Save leaves the stream positioned at its end, so it is rewound to let the
                    // decoder read from the first byte.
                    ms.Seek(0, SeekOrigin.Begin);
                    image.StreamSource = ms;
                    image.EndInit();
                }
                catch (Exception e)
                {
                    StaticLog.Log(e, false);
                }
            }
            return image;
        }

        public static BitmapSource BitmapToBitmapSource(Bitmap bitmap)
        {
            // Unlike BitmapToImageSource, a null bitmap yields null here.
            if (bitmap.IsNull()) return null;

            // The pixels are locked as 32bpp RGB, which matches Bgr32, whatever the source
            // PixelFormat is. The stride and buffer size come from the locked data. Copying
            // finishes inside Create, which is why UnlockBits can follow it.
            var x = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            BitmapSource res;
            // The try/finally unlocks the bits even when Create throws, so the Bitmap is not left
            // locked.
            try
            {
                // The DPI comes from the bitmap, so the WPF size in device-independent units
                // scales with it. For example, a 200-pixel-wide bitmap at 192 DPI comes out 200 *
                // 96 / 192 = 100 units wide.
                res = System.Windows.Media.Imaging.BitmapSource.Create(
                    x.Width, x.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution,
                    PixelFormats.Bgr32, null, x.Scan0, x.Stride * x.Height, x.Stride);
            }
            finally
            {
                bitmap.UnlockBits(x);
            }

            return res;
        }

        public static ImageSource BitmapToImageSourceThrowFile(Bitmap src)
        {
            // GetTempFileName creates an empty file with a unique name; Save then overwrites it
            // with the image.
            var fileName = Path.GetTempFileName();
            src.Save(fileName);
            // Backslashes in the path are turned into forward slashes before the Uri is built.
            return new BitmapImage(new Uri(fileName.Replace('\\', '/')));
        }

        public static void RefreshCommands()
        {
            // The call is queued on the dispatcher, so WPF re-evaluates CanExecute for all
            // commands even when this is called from a worker thread.
            BeginInvoke(() => CommandManager.InvalidateRequerySuggested());
        }
        public static void SafeSetItemSource(this DataGrid dataGrid, IEnumerable source)
        {
            // Up to three attempts are made. Each one ends pending edits and then swaps the
            // source. If all three throw, the grid keeps its old source and the method returns
            // quietly.
            for (var i = 0; i < 3; ++i)
            {
                try
                {
                    dataGrid.CancelEdit();
                    dataGrid.CancelEdit();
                    dataGrid.CancelEdit();
                    // A safe cast is used, so a default view that is not a ListCollectionView
                    // is skipped here.
                    var collectionViewSource = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) as ListCollectionView;
                    if (!collectionViewSource.IsNull())
                    {
                        // Edits still open in the old default view are committed, not dropped,
                        // before the view is replaced. Assigning ItemsSource while the view is in
                        // an edit or add transaction can throw InvalidOperationException.
                        if (collectionViewSource.IsEditingItem) collectionViewSource.CommitEdit();
                        if (collectionViewSource.IsAddingNew) collectionViewSource.CommitNew();
                    }
                    dataGrid.ItemsSource = source;
                }
                catch (InvalidOperationException e)
                {
                    // The second argument to StaticLog.Log is true for attempts 0 and 1 and false
                    // for the final attempt. The continue retries the whole sequence.
                    StaticLog.Log(e, i < 2);
                    continue;
                }
                // This is reached only when the assignment succeeded, which ends the retries.
                break;
            }
        }

        public static void BeginInvoke(Action procedure)
        {
            var dispatcher = Dispatcher;
            // With a dispatcher the call returns at once and the action runs later. Without one,
            // the action runs synchronously right here, so callers cannot rely on deferral.
            if (dispatcher.IsNull()) procedure(); else dispatcher.BeginInvoke(procedure);
        }

        public static void BeginInvoke(Action procedure, int time)
        {
			// The procedure is wrapped so that, whenever Utils.BeginInvoke runs the wrapper with
			// this time value, the procedure itself goes onto the GUI dispatcher through the
			// overload above.
			Utils.BeginInvoke(() => BeginInvoke(procedure), time, null);
        }

        public static void Invoke(Action procedure)
        {
            var dispatcher = Dispatcher;
            // This blocks the caller until the action finishes. On the dispatcher's own thread,
            // Dispatcher.Invoke runs the action immediately.
            if (dispatcher.IsNull()) procedure(); else dispatcher.Invoke(procedure);
        }

        /// <summary>
        /// Runs the action directly when there is no dispatcher or the caller is already on the GUI
        /// thread; otherwise it marshals synchronously through Invoke. Exceptions from the action
        /// reach the caller in every case.
        /// </summary>
        public static void InvokeInGui(Action procedure)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.IsNull()) { procedure(); return; }
            if (!Dispatcher.CheckAccess())
            {
                Invoke(procedure);
                return;
            }
            procedure();
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static bool CheckAccess()
        {
            // True when there is no dispatcher, since there is nothing to marshal to, or when the
            // caller is on the dispatcher's thread.
            return Dispatcher.IsNull() || Dispatcher.CheckAccess();
        }

        [Localizable(false)]
        public static Brush GetBrush(string resourceName, bool notFoundIcon = true)
        {
            // A missing key or a resource that is not a Brush gives the IconNotFound placeholder.
            // With notFoundIcon set to false it gives null instead.
            return TryFindResource(resourceName) as Brush ?? (notFoundIcon ? IconNotFound : null);
        }

        [Localizable(false)]
        public static object TryFindResource(string resourceName)
        {
            // Returns null for an empty name, for no Application, for a missing key, or for any
            // exception. It never throws.
            try
            {
                if (string.IsNullOrEmpty(resourceName)) return null;
                var application = Application.Current;
                if (application.IsNull()) return null;
                return application.TryFindResource(resourceName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The owner defaults to the main window. When needScale is true, it also attaches the
        /// shared font-size binding and wheel handler. Any exception, including the
        /// NullReferenceException when there is neither an owner nor a main window, is swallowed
        /// and leaves the window only partly set up.
        /// </summary>
        public static void SetupWindow(Window window, Window owner = null, bool needScale = true)
        {
            try
            {
                var mainWindow = owner ?? MainWindow;
                if (mainWindow.IsInitialized)
                {
                    window.Owner = mainWindow;
                }
                if (!needScale) return;
                if (!FontSizeBinding.IsNull())
                {
                    window.SetBinding(Control.FontSizeProperty, FontSizeBinding);
                }
                var onMouseWheel = OnMouseWheel;
                if (onMouseWheel != null)
                { 
                    // Removing before adding keeps one copy of the handler when SetupWindow runs
                    // more than once on the same window.
                    window.PreviewMouseWheel -= onMouseWheel;
                    window.PreviewMouseWheel += onMouseWheel;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Global settings that SetupWindow applies to each window it handles afterwards. Windows
        /// set up earlier keep what they already got.
        /// </summary>
        public static MouseWheelEventHandler OnMouseWheel { get; set; }
        public static Binding FontSizeBinding { get; set; }

        public static void RegisterInStorage(Window window, UniversalStorage storage, [Localizable(false)] string id)
        {
            // The window is centred first. The registered setters below can then move and resize
            // it if the storage applies saved values through them.
            CenterWindow(window);
            // Keys are id plus a suffix, so id "Report" gives "ReportWidth", "ReportHeight" and so
            // on. The setters unbox with (double) and (WindowState) casts, so a stored value of
            // any other boxed type, such as an int, throws InvalidCastException.
            storage.Register(id + "Width", () => window.Width, x => window.Width = (double)x);
            storage.Register(id + "Height", () => window.Height, x => window.Height = (double)x);
            storage.Register(id + "Left", () => window.Left, x => window.Left = (double)x);
            storage.Register(id + "Top", () => window.Top, x => window.Top = (double)x);
            storage.Register(id + "WindowState", () => window.WindowState, x => window.WindowState = (WindowState)x);
            // A window that implements IRegisterable adds its own entries under the same id.
            var registerable = window as IRegisterable;
            if (!registerable.IsNull())
            {
                registerable.Register(storage, id);
            }
            window.Closed +=
                delegate
                {
                    // UpdateStoreStartWith receives the id prefix shared by all the keys above
                    // when the window closes.
                    storage.UpdateStoreStartWith(id);
                };
        }

        /// <summary>
        /// Adds the window to ShownWindows with Shift+Esc handling and a Closed handler. Calling it
        /// twice for one window adds it twice, and each Closed handler removes one entry.
        /// </summary>
        public static void AddToShown(Window window)
        {
            SubscribeToShiftEsc(window);
            window.Closed += delegate
                                {
                                    var owner = window.Owner;
                                    if (!owner.IsNull())
                                    {
                                        // The owner is reactivated unless CloseAllWindows closed
                                        // this window, which keeps a mass close from raising each
                                        // owner in turn. Errors are ignored because the window is
                                        // already gone.
                                        try { if (!IsAutoClosedWindow(window)) { owner.ActivateWindow(true); } }
                                        catch (Exception) {}
                                    }
                                    // Clearing DataContext and Content drops the closed window's
                                    // references to its view model and visual tree.
                                    window.DataContext = null;
                                    window.Content = null;
                                    ShownWindows.Remove(window);
                                };
            ShownWindows.Add(window);
        }

        public static void SubscribeToShiftEsc(Window window)
        {
            // Remove-then-add keeps exactly one subscription per window.
            window.PreviewKeyDown -= WindowPreviewKeyDown;
            window.PreviewKeyDown += WindowPreviewKeyDown;
        }

        private static void WindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers are compared with ==, so only Shift alone matches. Ctrl+Shift+Esc does
            // not match. The event is not marked handled.
            if (e.Key == Key.Escape && e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
            {
                CloseAllWindows();
            }
        }

        public static void CloseAllWindows()
        {
            // The array copy is needed because each Close runs the Closed handler, which removes
            // the window from ShownWindows.
            var localCopy = ShownWindows.ToArray();
            foreach (var window in localCopy)
            {
                try
                {
                    // The marker tag makes IsAutoClosedWindow return true in the Closed handler,
                    // so owners are not reactivated. It overwrites any earlier Tag, including
                    // ProjectsViewWindowTag, and a window whose Closing handler cancels keeps it.
                    window.Tag = "Mulder";
                    window.Close(); 
                }
                catch (Exception e)
                {
                    // Each window's failure is logged on its own, so one failed close does not
                    // stop the rest.
                    StaticLog.Log(e, false);
                }
            }
        }

        public static void CloseAllModalWindows()
        {
            // Unlike the other close-all methods, this one marshals to the GUI thread first. It
            // does not set the marker tag, so owners are reactivated as each window closes.
            InvokeInGui(() =>
            {
                var localCopy = ShownWindows.ToArray();
                foreach (var window in localCopy.Where(GetIsModal))
                {
                    try
                    {
                        window.Close();
                    }
                    catch (Exception e)
                    {
                        StaticLog.Log(e, false);
                    }
                }
            });
        }

        public static void CloseAllExtensionWindows()
        {
            var localCopy = ShownWindows.ToArray();
            // Each extension window's ShowExtensionDialog callback then runs with whatever
            // GetDialogResult holds, which is null unless it was set.
            foreach (var window in localCopy.Where(GetIsExtension))
            {
                try
                {
                    window.Close();
                }
                catch (Exception e)
                {
                    StaticLog.Log(e, false);
                }
            }
        }

        public static void SetIsModal(Window element, bool value)
		{
		    element.SetValue(IsModalProperty, value);
		}

        public static bool GetIsModal(Window element)
		{
		    return (bool)element.GetValue(IsModalProperty);
		}

        public static void SetIsExtension(Window element, bool value)
		{
		    element.SetValue(IsExtensionProperty, value);
		}

        public static bool GetIsExtension(Window element)
		{
		    return (bool)element.GetValue(IsExtensionProperty);
		}

        /// <summary>
        /// Non-modal windows store their outcome here, because Window.DialogResult can only be set
        /// on a window shown with ShowDialog.
        /// </summary>
        public static void SetDialogResult(Window element, bool? value)
		{
            element.SetValue(DialogResultProperty, value);
		}

        public static bool? GetDialogResult(Window element)
		{
		    return (bool?)element.GetValue(DialogResultProperty);
		}

        public static bool? ShowDialog(Window window, bool needScale = true)
        {
            // The order is setup, then tracking, then the modal flag, and only then the blocking
            // ShowDialog. The window is already in ShownWindows while open, so Shift+Esc and
            // CloseAllModalWindows can reach it.
            SetupWindow(window, null, needScale);
            AddToShown(window);
            SetIsModal(window, true);
            return window.ShowDialog();
        }

        public static bool IsProjectsViewWindowOpen()
        {
            return ShownWindows.Any(a => ProjectsViewWindowTag.Equals(a.Tag));
        }

        private static void ApplyValue<T>(T value, Action<T> action)
        {
            // Null members of the parameter object are skipped, so the dialog keeps its own
            // defaults for them.
            if (value.IsNull()) return;
            action(value);
        }

        public static SystemDialogResult ShowSaveFileDialog(Window window = null, SystemDialogParam param = null)
        {
            var dlg = new SaveFileDialog();
            if (!param.IsNull())
            {
                ApplyValue(param.DefaultExt, x => dlg.DefaultExt = x);
                ApplyValue(param.Filter, x => dlg.Filter = x);
                ApplyValue(param.FileName, x => dlg.FileName = x);
                ApplyValue(param.InitialDirectory, x => dlg.InitialDirectory = x);
            }
            // FileName and FileNames are copied whatever the outcome, so callers must check the
            // result before using them.
            return new SystemDialogResult(dlg.ShowDialog(window))
            {
                FileName = dlg.FileName,
                FileNames = dlg.FileNames
            };
        }

        public static string GetDescriptionFromExtension([Localizable(false)]string extension, string descriptionText)
        {
            // For example, extension ".csv" and text "Table" give "Table (.csv)|*.csv". The
            // extension needs its leading dot, because "csv" would give the pattern "*csv", which
            // matches any name ending in csv.
            return string.Format("{0} ({1})|*{1}", descriptionText, extension);
        }

        public static SystemDialogResult ShowOpenFileDialog(Window window = null, SystemDialogParam param = null)
        {
            var dlg = new OpenFileDialog();
            if (!param.IsNull())
            {
                ApplyValue(param.DefaultExt, x => dlg.DefaultExt = x);
                ApplyValue(param.Filter, x => dlg.Filter = x);
                ApplyValue(param.FileName, x => dlg.FileName = x);
                ApplyValue(param.Multiselect, x => dlg.Multiselect = x);
                ApplyValue(param.InitialDirectory, x => dlg.InitialDirectory = x);
            }
            // As in the save dialog, file names are copied whatever the outcome. With Multiselect
            // on, FileNames holds every chosen file.
            return new SystemDialogResult(dlg.ShowDialog(window))
                       {
                           FileName = dlg.FileName,
                           FileNames = dlg.FileNames
                       };
        }

        public static void ShowExtensionDialog(Window window, Action<bool?> action)
        {
            SetupWindow(window);
            AddToShown(window);
            SetIsModal(window, false);
            SetIsExtension(window, true);
            // The callback runs from Closed with the attached DialogResult, not
            // Window.DialogResult.
            window.Closed += delegate { action(GetDialogResult(window)); };
            window.Show();
            // ActivateExtensionDialog brings forward the first extension window in ShownWindows,
            // so with several open it may not be the one just shown.
            ActivateExtensionDialog(true);
        }

        public static void ActivateExtensionDialog(bool lightMode)
        {
            // The list is in AddToShown order, so the oldest open extension window wins.
            var extDialog = ShownWindows.FirstOrDefault(GetIsExtension);
            if (extDialog.IsNull()) return;
            // Light mode skips the minimize-and-restore step in ActivateWindow.
            extDialog.ActivateWindow(lightMode);
        }

        public static void Show(Window window)
        {
            SetupWindow(window);
            AddToShown(window);
            SetIsModal(window, false);
            window.Show();
        }

        public static void CheckWindow(Window window)
        {
            // A minimized window is restored first; otherwise it could not be seen after being
            // re-placed.
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // Only the primary screen's size is used. For example, on a 1920-wide screen, Left
            // 1500 with Width 600 reaches 2100, so the window is re-centred to Left 660. A window
            // placed on another monitor fails this test the same way.
            if (window.Left < 0 || window.Left + window.Width > screenWidth || window.Top < 0 || window.Top + window.Height > screenHeight)
            {
                // The size is clamped to the screen before centring, so Left and Top cannot go
                // negative.
                window.Width = Math.Min(window.Width, screenWidth);
                window.Height = Math.Min(window.Height, screenHeight);
                CenterWindow(window);
            }
        }

        private static bool IsAutoClosedWindow(Window window)
        {
            if (!window.IsNull())
                return window.Tag as string == "Mulder";
            return false;
        }

        public static void BringToFrontMainWindow(Window closed)
        {
            if (IsAutoClosedWindow(closed)) return;
            // MainWindow can be null; ActivateWindow tolerates that because its null check runs
            // inside the marshalled lambda.
            ActivateWindow(MainWindow, true);
        }

        public static void ActivateWindow(this Window window, bool lightMode)
        {
            InvokeInGui(() =>
            {
                if (window.IsNull()) return;
                // Outside light mode, the window is minimized and then put back in its previous
                // state, or Normal if it was minimized. This passes it through a state change
                // before activation.
                if (!lightMode)
                {
                    var windowState = window.WindowState;
                    window.WindowState = WindowState.Minimized;
                    window.WindowState = windowState == WindowState.Minimized ? WindowState.Normal : windowState;
                }
                window.Activate();
                // Setting Topmost to true and then false lifts the window above other windows
                // without leaving it permanently topmost.
                window.Topmost = true;
                window.Topmost = false;
                window.Focus();
            });
        }

        public static void CenterWindow(Window window)
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;

            var win_w = window.Width;
            var win_h = window.Height;
            // For example, on a 1920x1080 screen an 800x600 window gets Left 560 and Top 240. If
            // Width or Height is NaN, as when unset or sized to content, Left and Top become NaN
            // as well.
            window.Left = screenWidth / 2 - win_w / 2;
            window.Top = screenHeight / 2 - win_h / 2;
        }

	    public static bool IsConsole { get; set; }

	    public static Window MainWindow
        {
            get
            {
                var application = Application.Current;
	            // Null when there is no Application, so callers must check.
	            return application.IsNull() ? null : application.MainWindow;
            }
        }

        public static void SetCursors(Cursor cursor)
        {
            Cursor formCursor = cursor;

            // Arrow is mapped to null, which clears the main window's override so each element
            // shows its own cursor again.
            if (cursor == Cursors.Arrow)
            {
                formCursor = null;
            }

            // The change is queued, so it applies on the GUI thread after the caller returns. When
            // there is no dispatcher, it applies immediately.
            BeginInvoke(() =>
                            {
								var mainWindow = MainWindow;
								if (mainWindow.IsNull()) return;
                                mainWindow.Cursor = formCursor;
                            });
        }

        public static Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, int, MessageBoxResult> OverrideMessageBox
        {
            get
            {
                return _overrideMessageBox;
            }
            set
            {
                // This is set-once: any assignment after a non-null value throws, even an
                // assignment of null.
                if (!_overrideMessageBox.IsNull()) throw new Analytic31Exception("OverrideMessageBox");
                _overrideMessageBox = value;
            }
	    }
	    private static Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, int, MessageBoxResult> _overrideMessageBox;

        /// <summary>
        /// The result passed on is No for a Yes/No question. The timeout reaches only the override
        /// delegate, which is the only code that receives it.
        /// </summary>
        public static MessageBoxResult ShowQuestionMessageBox(string text, int timeOut = 0)
        {
            return ShowMessageBox(text, Program, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, timeOut);
        }

        public static MessageBoxResult ShowInformationMessageBox(string text, int timeOut = 0)
        {
            return ShowMessageBox(text, Program, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, timeOut);
        }

        public static MessageBoxResult ShowAutoCloseWarningMessageBox(string text)
        {
            // The value 3 is passed as the timeout. Only the override delegate receives it; the
            // built-in MessageBox does not.
            return ShowWarningMessageBox(text, 3);
        }
        public static MessageBoxResult ShowWarningMessageBox(string text, int timeOut = 0)
        {
            return ShowMessageBox(text, Program, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, timeOut);
        }

        public static MessageBoxResult ShowWarningMessageBox(Window owner, string text, int timeOut = 0)
        {
            return ShowMessageBox(owner, text, Program, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, timeOut);
        }

        public static MessageBoxResult ShowWarningCancelMessageBox(string text, int timeOut = 0)
        {
            return ShowMessageBox(text, Program, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel, timeOut);
        }

        public static MessageBoxResult ShowWarningCancelMessageBox(Window owner, string text, int timeOut = 0)
        {
            return ShowMessageBox(owner, text, Program, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel, timeOut);
        }

        public static MessageBoxResult ShowErrorMessageBox(string text, int timeOut = 0)
        {
            return ShowMessageBox(text, Program, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, timeOut);
        }

        public static MessageBoxResult ShowErrorMessageBox(Window owner, string text, int timeOut = 0)
        {
            return ShowMessageBox(owner, text, Program, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, timeOut);
        }

        public static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage messageBoxImage, int timeOut = 0)
        {
            // MessageBoxResult.None as the default result leaves the built-in box to choose its
            // own default button.
            return ShowMessageBox(text, caption, buttons, messageBoxImage, MessageBoxResult.None, timeOut);
		}

		public static MessageBoxResult ShowMessageBox(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage messageBoxImage, int timeOut = 0)
		{
			return ShowMessageBox(owner, text, caption, buttons, messageBoxImage, MessageBoxResult.None, timeOut);
		}

		public static MessageBoxResult ShowMessageBox(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage messageBoxImage, MessageBoxResult defaultResult, int timeOut = 0)
		{
    		var result = MessageBoxResult.None;
			// InvokeInGui waits for the lambda, so result is assigned before the return below
			// reads it.
			InvokeInGui(() => {
								var overrideMessageBox = OverrideMessageBox;
								// With no owner given, the main window becomes the owner. With
								// neither, the box is shown without an owner.
								var mainWindow = owner ?? MainWindow;
								if (overrideMessageBox.IsNull()) result = mainWindow.IsNull() ? 
								MessageBox.Show(text, caption, buttons, messageBoxImage, defaultResult) : 
								MessageBox.Show(mainWindow, text, caption, buttons, messageBoxImage, defaultResult); 
								else result = overrideMessageBox(text, caption, buttons, messageBoxImage, defaultResult, timeOut);
            });
            return result;
        }

        public static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage messageBoxImage, MessageBoxResult defaultResult, int timeOut = 0)
        {
            // A null owner sends the box to the main window, or leaves it unowned if there is no
            // main window.
            return ShowMessageBox((Window)null, text, caption, buttons, messageBoxImage, defaultResult, timeOut);
        }

        public static Brush IconNotFound
        {
            get
            {
                // The lookup passes notFoundIcon as false so GetBrush does not come back into this
                // property. The first result is cached, so if this runs before the resource is
                // loaded, red stays the placeholder for good.
                return _iconNotFound
                       ?? (_iconNotFound = GetBrush("IconNotFound", false) ?? Brushes.Red);
            }
	    }
	    private static Brush _iconNotFound;

        public static BrushGroup GetBrushGroup(string iconKey, bool searchSubIcons)
        {
            var iconGroup = new BrushGroup
                            {
                Icon = GetBrush(iconKey) ?? IconNotFound
                            };
            if (!searchSubIcons) return iconGroup;
            // For key "Save", the lookups are "SaveMouseOver" and "SaveMouseDown". A missing
            // variant reuses the main icon, so hover and press look unchanged.
            iconGroup.IconMouseOver = GetBrush(iconKey + "MouseOver", false) ?? iconGroup.Icon;
            iconGroup.IconMouseDown = GetBrush(iconKey + "MouseDown", false) ?? iconGroup.Icon;
            return iconGroup;
        }

        public static IconGroup GetIconGroup(string iconKey, bool searchSubIcons)
        {
            return new IconGroup(GetBrushGroup(iconKey, searchSubIcons));
        }

        public static void SelectTreeItem<T>(TreeView tree, IEnumerable<T> itemsToSelect) where T : class
        {
            // itemsToSelect is a path of data items from a root item down to the target. First
            // throws InvalidOperationException on an empty path, and nothing happens when the
            // root's container has not been generated.
            var item = tree.ItemContainerGenerator.ContainerFromItem(itemsToSelect.First()) as TreeViewItem;
			if (item.IsNull()) return;
            Expand(item, itemsToSelect.Skip(1).ToArray());
        }

        /// <summary>
        /// For the path [A, B, C], the container of A calls Expand with [B, C], finds B among A's
        /// items, recurses with [C] and then with [], and the last call selects C. It returns false
        /// when a step is not found, and SelectTreeItem ignores the result.
        /// </summary>
        private static bool Expand<T>(TreeViewItem treeViewItem, IEnumerable<T> itemsToSelect) where T : class
        {
            if (!itemsToSelect.Any())
            {
                treeViewItem.IsSelected = true;
                return true;
            }
            var first = itemsToSelect.First();
            var items = treeViewItem.Items;
            if (treeViewItem.HasItems)
            {
                // The subtree is expanded so that child containers can be generated before the
                // lookup below.
                treeViewItem.ExpandSubtree();

                foreach (var item in items)
                {
                    // Matching is by reference, so an equal but different object is not found.
                    if (!ReferenceEquals(item, first)) continue;
                    var container = treeViewItem.ItemContainerGenerator.ContainerFromItem(first) as TreeViewItem;
                    return Expand(container, itemsToSelect.Skip(1));
                }
            }
            return false;
        }

        public static Brush DefaultProcessBrush
        {
            get
            {
                // The lookup goes through TryFindResource, which checks Application.Current for null.
                if (_defaultProcessBrush.IsNull()) _defaultProcessBrush = TryFindResource("DefaultProcessIcon") as Brush ?? Brushes.Red;
				// Like IconNotFound, a red fallback cached before the resource exists is kept for
				// good.
				return _defaultProcessBrush;
            }
        }
		private static Brush _defaultProcessBrush;

        public static string DefString 
		{
			get { return _defString; } 
			set { _defString = value; }
		}

		private static string _defString;

        public static Brush ConvertToBrush(string value)
        {
            try
            {
                // The value is XAML markup for a brush. Empty or null input gives the default
                // brush and is not cached.
                if (string.IsNullOrEmpty(value)) return DefaultProcessBrush;
                Brush brush;
                if (IconCacheDictionary.TryGetValue(value, out brush))
                {
                    return brush;
                }
                // Both parsed brushes and the default fallback for non-Brush results are cached
                // under the exact input text, so repeated strings are parsed once. Text that
                // throws is not cached and is parsed again on every call.
                brush = System.Windows.Markup.XamlReader.Parse(value) as Brush ?? DefaultProcessBrush;
                IconCacheDictionary[value] = brush;
                return brush;
            }
            catch (Exception)
            {
                return DefaultProcessBrush;
            }
        }

        public static Rectangle ConvertToRectangle(string value, double size = 16)
        {
            // The rectangle is a square of the given size filled with the converted brush, so a
            // bad value shows the default process brush.
            return new Rectangle {Width = size, Height = size, Fill = ConvertToBrush(value)};
        }

        /// <summary>
        /// Keys are the full XAML text, compared exactly, case included.
        /// </summary>
        private static readonly Dictionary<string, Brush> IconCacheDictionary = new Dictionary<string, Brush>();

        /// <summary>
        /// Search descendant for a child of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of DependencyObject to search for</typeparam>
        /// <param name="parent">The DependencyObject to search</param>
        /// <param name="filter">Filter allows to find control of not only necessary type but necessary as well.</param>
        /// <returns>The first child of the specified type or null if not found.</returns>
        public static T GetVisualChild<T>(Visual parent, Predicate<T> filter = null) where T : Visual
        {
	        var count = VisualTreeHelper.GetChildrenCount(parent);
            T result = null;
            for (int i = 0; i < count; i++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(parent, i);
                // A child of type T is taken itself and its descendants are not searched; only a
                // child that is not a T is searched recursively.
                var current = child as T ?? GetVisualChild(child, filter);
                result = current;
                if (result == null) continue;
                if (filter.IsNull()) break;
                if (filter(result)) break;
                // A candidate rejected by the filter is dropped and the search moves to the next
                // sibling. The rejected element's own descendants are never searched.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// This is a lazy iterator, so the visual tree is read only as the caller enumerates. It
        /// should be enumerated on the GUI thread while the tree is stable.
        /// </summary>
        public static IEnumerable<T> GetAllVisualChildren<T>(Visual parent, Predicate<T> filter = null) where T : Visual
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(parent, i);
                var current = child as T;
                // Only elements that are not a T are searched further, so a T nested inside
                // another T is never returned.
                if (current.IsNull())
                {
                    foreach (var value in GetAllVisualChildren(child, filter))
                    {
                        yield return value;
                    }
                    continue;
                }
                if (filter.IsNull())
                {
                    yield return current;
                    continue;
                }
                if (!filter(current)) continue;
                yield return current;
            }
        }

        public static Rect GetColumnRect(DataGrid dataGrid, DataGridColumn column)
        {
            var columns = dataGrid.Columns;
			// положение датагрида
            var rowHeader = GetVisualChild<DataGridRowHeader>(dataGrid);
			// The first row header found in the visual tree sets the starting offset. The offset
			// is 5 when no row header is found.
			var offset = rowHeader.IsNull() ? 5 : rowHeader.ActualWidth;
			var scrollViewer = GetVisualChild<ScrollViewer>(dataGrid);
			double position = offset;
			if (!scrollViewer.IsNull() && scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				// The horizontal scroll is subtracted so that the rectangle is in the grid's
				// visible coordinates.
				position -= scrollViewer.ContentHorizontalOffset;
			}

            // Columns are sorted by display position, because the Columns list keeps its original
            // order after the user reorders columns.
            var cols = columns.OrderBy(x => GetColumnPosition(dataGrid, x));
            foreach (var col in cols)
            {
                if (ReferenceEquals(col, column))
                {
                    break;
                }
				if (col.Visibility == Visibility.Collapsed)
				{
                    continue;
	            }
                // Only visible columns before the target are summed. For example, header 20,
                // scroll 30 and preceding widths 100 and 80 give X = 20 - 30 + 180 = 170. A column
                // not in the grid gets the total width of all visible columns.
                position += col.ActualWidth;
            }
            return new Rect { X = position, Y = 0, Height = dataGrid.ActualHeight, Width = column.ActualWidth };
        }

        public static Rect GetRowRect(DataGrid dataGrid, DataGridRow row)
        {
            // TranslatePoint gives the row's top-left corner in the grid's own coordinates.
            var relativePoint = row.TranslatePoint(new Point(0, 0), dataGrid);
            var scrollViewer = GetVisualChild<ScrollViewer>(dataGrid);
            if (!scrollViewer.IsNull() && scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                // The scroll offset is added back to X when the horizontal scrollbar shows.
                relativePoint.X += scrollViewer.HorizontalOffset;
            }
            // The width is capped at the grid's width, so a row wider than the viewport is
            // clipped.
            return new Rect(relativePoint, new Point(relativePoint.X + Math.Min(row.ActualWidth, dataGrid.ActualWidth), relativePoint.Y + row.ActualHeight));
        }

        public static int GetColumnPosition(DataGrid dataGrid, DataGridColumn column)
        {
            // DisplayIndex is -1 while a column is not yet placed, so its index in Columns is used
            // instead.
            return column.DisplayIndex > -1
                       ? column.DisplayIndex
                       : dataGrid.Columns.IndexOf(column);
        }

        public static void Subscribe(this DependencyProperty property, Type type, object source, EventHandler handler, bool subscribe)
        {
            var dpd = DependencyPropertyDescriptor.FromProperty(property, type);
            // The handler is removed first, so repeated calls never register it twice. Passing
            // subscribe as false only unsubscribes, and that must be done with the same source and
            // handler to release the registration.
            dpd.RemoveValueChanged(source, handler);
            if (subscribe)
            {
                dpd.AddValueChanged(source, handler);
            }
        }

        public static void SubscribeToMainWindowLoaded(RoutedEventHandler handler, bool flg)
        {
            var application = Application.Current;
            if (application.IsNull()) return;
            var mainWindow = application.MainWindow;
            if (mainWindow.IsNull()) return;
            // With flg false the handler is only removed. The method does nothing when there is no
            // application or main window.
            mainWindow.Loaded -= handler;
            if (flg)
            {
                mainWindow.Loaded += handler;
            }
        }

        public static void Close()
        {
            // The steps are queued: tracked windows are closed with the marker tag, then every
            // application window in reverse of its order in Application.Windows, then the main
            // window. Errors in the second step are logged; any other error, such as a null
            // MainWindow, is swallowed.
            BeginInvoke(() =>
            {
                try
                {
                    CloseAllWindows();
                    try
                    {
                        var windows = Application.Current.Windows.OfType<Window>().Reverse().ToArray();
                        foreach (var window in windows)
                        {
                            window.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        StaticLog.Log(e, false);
                    }
                    MainWindow.Close();
                }
                catch (Exception)
                {
                }
            });
        }

        public static void ManualScroll(ScrollViewer scrollViewer, MouseWheelEventArgs e)
        {

            // The wheel delta is quartered with a minimum step of 10. Delta 120 scrolls up 30;
            // Delta -20 gives -5, which is raised to a 10-unit scroll down. A zero delta counts as
            // upward.
            int dif = e.Delta / 4;
            if (e.Delta < 0 && dif > -10) dif = -10;
            else if (e.Delta >= 0 && dif < 10) dif = 10;
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dif);
            // Marking the event handled stops the ScrollViewer's own wheel scrolling, so the
            // offset does not move twice.
            e.Handled = true;
        }

        /// <summary>
        /// Holds the element that FocusCostyl focuses. Each SetCostyl call replaces it, and the
        /// reference keeps the element alive.
        /// </summary>
        private static UIElement _btnCostyl;

        public static void SetCostyl(UIElement btnCostyl)
        {
            _btnCostyl = btnCostyl;
        }

        public static void FocusCostyl()
        {
            // The field is read into a local once, so a SetCostyl call between the null check and
            // the queued focus cannot change the target.
            var constyl = _btnCostyl;
            if (constyl.IsNull()) return;
            InvokeInGui(() =>
            {
                try
                {
                    constyl.Focus();
                }
                catch (Exception e)
                {
                    StaticLog.Log(e, false);
                }
            });
        }

        public static Color MakeContrastColor(Color color)
        {
            var contrast = Contrast(color);
            // Contrast is measured against white. A colour already at 3.5 or above is returned
            // unchanged.
            if (contrast >= MinContrast) return color;
            var red = color.R;
            var green = color.G;
            var blue = color.B;
            // All channels drop by 1 each step until the ratio reaches 3.5. The loop always ends
            // with a passing colour, because black gives 21. For example, white stops at
            // (136,136,136) after 119 steps, where the ratio is about 3.54. Channels that reach 0
            // stop, so the hue can shift.
            while (red > 0 || green > 0 || blue > 0)
            {
                red = DecByte(red);
                green = DecByte(green);
                blue = DecByte(blue);
                color = Color.FromRgb(red, green, blue);
                contrast = Contrast(color);
                if (contrast >= MinContrast)
                {
                    break;
                }
            }
            return color;
        }

        public static HSV ToHSV(Color c)
        {
            return ToHSV(RGB.FromColor(c));
        }

        /// <summary>
        /// V is the largest channel, S is delta / max, and H is in degrees from 0 to 360. For
        /// example, (1, 0.5, 0) gives V 1, S 1 and H (0.5 - 0) / 1 * 60 = 30.
        /// </summary>
        public static HSV ToHSV(RGB c)
        {
            HSV hsv;
            var min = c.R < c.G ? c.R : c.G;
            min = min < c.B ? min : c.B;

            var max = c.R > c.G ? c.R : c.G;
            max = max > c.B ? max : c.B;

            hsv.V = max;                                // значение
            var delta = max - min;
            // A grey colour has no defined hue, so H is 0 and S is 0.
            if (delta < 0.00001)
            {
                hsv.S = 0;
                hsv.H = 0; // undefined
                return hsv;
            }
            if (max > 0.0)
            { // NOTE: if Max is == 0, this divide would cause a crash
                hsv.S = (delta / max);                  // насыщенность
            }
            else
            {
                // if max is 0, then r = g = b = 0              
                // s = 0, h is undefined
                hsv.S = 0.0;
                hsv.H = double.NaN;                            // its now undefined
                return hsv;
            }
            if (c.R >= max)                               // > is bogus, just keeps compilor happy
                hsv.H = (c.G - c.B) / delta;        // между желтым и пурпурным
            else
            if (c.G >= max)
                hsv.H = 2.0 + (c.B - c.R) / delta;  // между бирюзовым и желтым
            else
                hsv.H = 4.0 + (c.R - c.G) / delta;  // между пурпурным и бирюзовым

            hsv.H = hsv.H * 60.0;                              // градусы

            // A negative sector result wraps around. For example, (1, 0, 0.5) gives -0.5 * 60 =
            // -30, which becomes 330.
            if (hsv.H < 0.0)
                hsv.H = hsv.H + 360.0;

            return hsv;
        }

        public static RGB ToRGB(HSV v)
        {
            // The grey branch also covers the NaN hue produced by ToHSV, since that always comes
            // with S 0.
            if (v.S <= 0)       // < is bogus, just shuts up warnings
            {
                // greyscale
                return new RGB(v.V, v.V, v.V);
            }
            var hh = v.H;
            if (hh >= 360.0)
                hh = 0.0;
            hh /= 60.0;
            // i is the 60-degree sector, ff is the position inside it, and p, q and t are the
            // three blended channel values. For example, H 30, S 1, V 1 gives i 0, ff 0.5, p 0 and
            // t 0.5, so the result is (1, 0.5, 0), which inverts the ToHSV example.
            var i = (long)hh;
            var ff = hh - i;
            var p = v.V * (1 - v.S);
            var q = v.V * (1 - (v.S * ff));
            var t = v.V * (1 - (v.S * (1 - ff)));
            switch (i)
            {
                case 0:
                    return new RGB(v.V, t, p);
                case 1:
                    return new RGB(q, v.V, p);
                case 2:
                    return new RGB(p, v.V, t);
                case 3:
                    return new RGB(p, q, v.V);
                case 4:
                    return new RGB(t, p, v.V);
                default: // case 5:
                    return new RGB(v.V, p, q);
            }
        }

        private static byte DecByte(byte b)
        {
            // The value is held at 0 instead of wrapping to 255.
            return b > 0 ? (byte)(b - 1) : (byte)0;
        }

        public static double Contrast(Color color)
        {
            return Contrast(Colors.White, color);
        }

        public static double Contrast(Color background, Color foreground)
        {
            // The ratio is not symmetric: it ranges from 1/21 to 21, and is below 1 when the
            // foreground is lighter than the background.
            return (Luminanace(background) + .05) / (Luminanace(foreground) + .05);
        }

        public static double Luminanace(Color c)
        {
            // The three weights sum to 1, so white gives 1 and black gives 0.
            return PV(c.R) * 0.2126 +
                PV(c.G) * 0.7152 +
                PV(c.B) * 0.0722;
        }

        private static double PV(byte b)
        {
            var x = b / 255.0;
            // This is the sRGB linearisation of one channel, with a linear segment near black and
            // a 2.4 power curve above. For example, 128 gives 0.502, and ((0.502 + 0.055) /
            // 1.055)^2.4 is about 0.216.
            return x <= 0.03928 ? x / 12.92 : Math.Pow(((x + 0.055) / 1.055), 2.4);
        }

        public static Border CreateRecIndicator()
        {
            // An outer border holds an inner one, each styled from a resource. A missing resource
            // gives a null Style and the default look.
            var result = new Border
                             {
                Style = TryFindResource("BorderRecIndicator") as Style
                             };
            var recIndicator = new Border
                                   {
                Style = TryFindResource("RecIndicator") as Style
                                   };
            result.Child = recIndicator;
            return result;
        }

        public static Func<object> GetChart3DDelegate
        {
            get
            {
                return _getChart3DDelegate;
            }
            set
            {
                // Set-once, like OverrideMessageBox: a second assignment throws.
                if (!_getChart3DDelegate.IsNull()) throw new Analytic31Exception("GetChart3DDelegate");
                _getChart3DDelegate = value;
            }
        }
        private static Func<object> _getChart3DDelegate;

        public static object GetChart3D()
        {
            var func = GetChart3DDelegate;
            if (func != null)
            {
                return func();
            }
            // With no delegate registered, a fixed text is returned instead of a chart object.
            return "График 3Д";
        }

        public static Func<string> RestartApplicationCommandLineDelegate
        {
            get
            {
                return _restartApplicationCommandLineDelegate;
            }
            set
            {
                // Set-once: a second assignment throws.
                if (!_restartApplicationCommandLineDelegate.IsNull()) throw new Analytic31Exception("RestartApplicationCommandLineDelegate");
                _restartApplicationCommandLineDelegate = value;
            }
        }
        private static Func<string> _restartApplicationCommandLineDelegate;

        public static string GetRestartCommandLine()
        {
            // The executable name is cut out of the current command line, and any empty "" left
            // where it was quoted is removed. For example, if the name matches the quoted path
            // text, "path" /x becomes " /x".
            var stringBuilder = new StringBuilder(Environment.CommandLine.Replace(CommandLine.ExeNameOriginal, string.Empty).Replace("\"\"", string.Empty));
            var func = RestartApplicationCommandLineDelegate;
            // The delegate's text is appended with no separator, so it must supply its own leading
            // space.
            if (!func.IsNull()) stringBuilder.Append(func());
            return stringBuilder.ToString();
        }

        public static void RestartApplication()
        {
            var mainWindow = MainWindow;
	        if (mainWindow.IsNull()) return;
            mainWindow.Close();
            // No new process starts when the main window still reports IsActive after Close
            // returns, or when the program was started from the panel.
            if (mainWindow.IsActive || CommandLine.IsStartFromPanel) return;
            External.Run(CommandLine.ExeName, GetRestartCommandLine());
        }
    }
}
