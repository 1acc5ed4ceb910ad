/*
 * Lists the two concentration units a value can be shown in, each tagged with a Description label
 * for display.
 */
using System.ComponentModel;

namespace PlugIn
{
    public enum ConcentrationUnit
    {
        [Description("Об. %")]
        VOLUMEPERCENT,
        [Description("ppm")]
        PPM
    };
}
