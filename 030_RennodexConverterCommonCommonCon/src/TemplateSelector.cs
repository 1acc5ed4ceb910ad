using System.Windows.Controls;

namespace Rennodex.Converter.Common.CommonControls
{
    /// <summary>Base of the template selectors of the converter's lists.</summary>
    public abstract class TemplateSelector : DataTemplateSelector
    {
    }
}
