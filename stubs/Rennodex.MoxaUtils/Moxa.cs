// Stand-in for Rennodex.MoxaUtils (MOXA NPort serial-to-Ethernet converters), which is not in the
// repository: the converter as the panel lists it and hands it to the instrument search.
namespace Rennodex.MoxaUtils
{
    public class Moxa
    {
        public string Serial { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
    }
}
