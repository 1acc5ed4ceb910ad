/*
 * Holds the Min and Max pair returned by GetVialRange; nothing enforces Min not exceeding Max.
 */
namespace Rennodex.Panel.Peripheral.Common;

public class VialRange
{
    public int Min { get; set; }

    public int Max { get; set; }
}
