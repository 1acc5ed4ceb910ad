/*
 * Defines an attached boolean property that, when set true on a WPF Window, keeps the window
 * inside the virtual screen once it loads. Changing the property detaches and then, if the new
 * value is true, reattaches a Loaded handler that calls the public clamping routine, which can
 * also be called directly. Clamping moves a negative Top or Left to zero, shrinks oversized
 * dimensions, then pulls the far edges back inside the screen.
 */
namespace Rennodex.Analytic31.UserControls.ThirdPartyClasses
{
    using System;
    using System.Windows;

    /// <summary>
    /// A simple behavior to correct window positon if it is out of screen bounds.
    /// </summary>
    public class WindowPositionBehavior
    {
        /// <summary>
        /// Defaults to false, and the callback runs on every change of value.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(WindowPositionBehavior),
              new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsEnabledChanged)));

        public static void SetIsEnabled(Window window, bool value)
        {
            window.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsEnabled(Window window)
        {
            return (bool)window.GetValue(IsEnabledProperty);
        }

        private static void IsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var window = dependencyObject as Window;
            if (window == null) 
                return;

            // Detaching first keeps at most one handler attached, even if true is set repeatedly.
            window.Loaded -= WindowLoaded;
            if (!(bool)e.NewValue) return;
            window.Loaded += WindowLoaded;
        }

        private static void WindowLoaded(object sender, RoutedEventArgs e)
        {
            CorrectWindowPosition(sender as Window);
        }

        public static void CorrectWindowPosition(Window window)
        {
            try
            {
                // A Loaded sender that is not a Window arrives here as null.
                if (window == null) return;

                double width = SystemParameters.VirtualScreenWidth;
                double height = SystemParameters.VirtualScreenHeight;

                if (window.Top < 0)
                {
                    window.Top = 0;
                }

                if (window.Left < 0)
                {
                    window.Left = 0;
                }

                if (window.ActualHeight > height)
                {
                    window.Height = height;
                }

                if (window.ActualWidth > width)
                {
                    window.Width = width;
                }

                // Example: Top 900 with ActualHeight 400 on a 1080 screen gives 1300, so Top
                // becomes 680.
                if (window.Top + window.ActualHeight > height)
                {
                    window.Top = height - window.ActualHeight;
                }

                if (window.Left + window.ActualWidth > width)
                {
                    window.Left = width - window.ActualWidth;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
