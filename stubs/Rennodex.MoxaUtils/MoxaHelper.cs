// Stand-in for Rennodex.MoxaUtils (MOXA NPort serial-to-Ethernet converters), which is not in the
// repository. The vendor's discovery and configuration protocol is not available here, so a
// refresh finds no converter and setting an address reports failure; the instrument search then
// lists the converters of the other kinds only.
using System.Net;

namespace Rennodex.MoxaUtils
{
    public class MoxaHelper
    {
        public static MoxaHelper Instance { get; } = new MoxaHelper();

        public Moxa[] Moxas { get; private set; } = new Moxa[0];

        public MoxaHelper Refresh()
        {
            Moxas = new Moxa[0];
            return this;
        }

        public bool SetSettings(Moxa moxa, IPAddress address)
        {
            return false;
        }
    }
}
