using System.Windows.Controls;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.Analytic31.UserControls.SpecialControls
{
    /// <summary>The choice of a calculation extension; the choice is kept in a storage once registered there.</summary>
    public class ExtensionSelector : ComboBox
    {
        /// <summary>Keeps the chosen extension in storage under key, and takes the one kept there.</summary>
        public void RegisterIn(UniversalStorage storage, string key)
        {
            storage.Register(key, () => SelectedIndex, value => SelectedIndex = (int)value);
        }
    }
}
