/*
 * Extends ICommand with display text, a hint, and brushes for its enabled and disabled icons.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommonEngineEx.Properties;

namespace CommonEngineEx.Classes
{
    public interface ICommandEx : ICommand
    {
        string Text { get; }
        string Hint { get; }
        Brush Icon { get; }
        Brush DisabledIcon { get; }
    }
}
