/*
 * Holds one mode line: a key, its values and a category.
 */
namespace Rennodex.Panel.Instrument.Aggregator.Helpers;

public class ModeLine
{
    public string Key { get; set; }
    public object[] Values { get; set; }
    public string Category { get; set; }
}
