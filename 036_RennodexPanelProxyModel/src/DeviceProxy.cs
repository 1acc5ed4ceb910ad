/*
 * Settable snapshot of a device's identity and state, filled by ParamHelper from a
 * ChromatographDevice tag.
 */
namespace Rennodex.Panel.ProxyModel
{
    public class DeviceProxy
    {
        public bool IsOutOfNorm { get; set; }

        public string Comment { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string SubId { get; set; }

        public int Number { get; set; }

        public bool IsNotConnected { get; set; }
    }
}
