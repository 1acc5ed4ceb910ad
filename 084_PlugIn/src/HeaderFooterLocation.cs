/*
 * Lists the three horizontal positions for a header or footer, each tagged with a Description
 * label for display.
 */
using System.ComponentModel;

namespace PlugIn
{
    public enum HeaderFooterLocation 
    {
        [Description("Слева")]
        LEFT,
        [Description("Центр")]
        CENTER,
        [Description("Справа")]
        RIGHT
    };
}
