/*
 * Shared definitions for the analytic module's commands and colors: an enum naming command kinds,
 * a command contract that extends WPF ICommand with text, icon, gesture and visibility members, an
 * HSV color triple, and a delegate that takes one object.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public enum Analytic31CommandType
    {
        /// <summary>
        /// Undefined is the first member, so it has value 0 and is what an unassigned
        /// Analytic31CommandType field holds.
        /// </summary>
        Undefined,
        ShowGraduation,
        ShowGraduationLevels,
        ShowSettings,

        RemoveGraduationChromatograms,
        ShowIntegrationWindow,
        ShowNistDetailWindow,
        ExportMSSearch,
        MSDIdentification,
        SpectrManualSearch
    }

    public interface IAnalytic31Command : ICommand
    {
        string Text { get; set; }
        string Hint { get; }

        string Name { get; }
        Brush Icon { get; set; }
        Brush DisabledIcon { get; set; }

        KeyGesture Gesture { get; set; }

        object Overlay { get; set; }

        void Refresh();
        bool ShowText { get; set; }
        bool ShowIcon { get; set; }
        /// <summary>
        /// Returns IAnalytic31Command, so setting icon and text visibility can be chained with
        /// other calls.
        /// </summary>
        IAnalytic31Command SetupView(bool showIcon, bool showText);
        Analytic31CommandType Type { get; set; }
    }

    public struct HSV
    {
        /// <summary>
        /// Color tone.
        /// </summary>
        public double H;
        /// <summary>
        /// Saturation level.
        /// </summary>
        public double S;
        /// <summary>
        /// Brightness level.
        /// </summary>
        public double V;
    }

    public delegate void AsyncRunerDelegate(object value);
}
