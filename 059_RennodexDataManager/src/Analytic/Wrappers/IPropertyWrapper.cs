/*
 * Exposes a readable and writable value together with its display name and display text.
 */
namespace Rennodex.DataManager.Analytic.Wrappers
{
    public interface IPropertyWrapper
    {
        string VisualName { get; }

        string VisualValue { get; }

        object Value { get; set; }
    }
}
