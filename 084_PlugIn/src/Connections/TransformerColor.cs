/*
 * Holds one color option: a display name, a value string, and a flag that marks whether it is
 * checked.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerColor
    {       
        public string ColorName { get; set; }
        public string ColorValue { get; set; }
        public bool IsChecked { get; set; }
    }
}
