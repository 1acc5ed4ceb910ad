/*
 * Holds a plugin's Id and Name as two plain settable strings.
 */
namespace Rennodex.AnalogTransmitter.NetCore.ProxyModel
{
    public class PluginInfoProxy
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
