/*
 * Holds the text fields of a device reply; MsdSearcher overwrites ip with the sender address.
 */
namespace Rennodex.Panel.MSD.Helpers
{
    public class MsdHeader
    {
        public string port { get; set; }
        public string device { get; set; }
        public string serial { get; set; }
        public string ip { get; set; }
    }
}
