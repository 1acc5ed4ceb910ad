/*
 * Dictionary of wrappers keyed by string that also carries a name fixed at construction.
 */
namespace Rennodex.DataManager.Analytic.Wrappers
{
    public class PropertiesDictionary : Dictionary<string, WrapperBase>
    {
        public PropertiesDictionary(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
