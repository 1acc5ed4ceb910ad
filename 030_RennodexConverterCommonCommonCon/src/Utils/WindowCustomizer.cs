/*
 * Adds an attached property that sets or clears the minimize-box bit in a window's native style. A
 * change is applied at once when the window already has a handle; otherwise it waits for
 * SourceInitialized. Apply reads the style word, changes that one bit and writes the word back.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Rennodex.Converter.Common.Utils
{
    /// <summary>Window frame settings WPF does not offer: CanMinimize false takes the minimize button off a window.</summary>
    public static class WindowCustomizer
    {
        private const int GwlStyle = -16;
        private const int WsMinimizeBox = 0x20000;

        /// <summary>
        /// The default is true, so a window that never sets the property keeps its native style
        /// untouched.
        /// </summary>
        public static readonly DependencyProperty CanMinimize = DependencyProperty.RegisterAttached(
            "CanMinimize", typeof(bool), typeof(WindowCustomizer), new PropertyMetadata(true, OnCanMinimizeChanged));

        public static bool GetCanMinimize(Window window)
        {
            return (bool)window.GetValue(CanMinimize);
        }

        public static void SetCanMinimize(Window window, bool value)
        {
            window.SetValue(CanMinimize, value);
        }

        private static void OnCanMinimizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window == null) return;
            if (new WindowInteropHelper(window).Handle == IntPtr.Zero)
            {
                // Removing before adding keeps a single subscription when the value changes twice
                // before the handle exists.
                window.SourceInitialized -= WindowSourceInitialized;
                window.SourceInitialized += WindowSourceInitialized;
            }
            else
            {
                Apply(window);
            }
        }

        private static void WindowSourceInitialized(object sender, EventArgs e)
        {
            // Apply reads the value at this moment, so only the last setting made before the
            // handle existed takes effect.
            Apply((Window)sender);
        }

        private static void Apply(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            var style = GetWindowLong(handle, GwlStyle);
            // Only this bit changes. With CanMinimize false, a style holding the bit loses it and
            // every other bit stays as it was.
            style = GetCanMinimize(window) ? style | WsMinimizeBox : style & ~WsMinimizeBox;
            SetWindowLong(handle, GwlStyle, style);
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
    }
}
