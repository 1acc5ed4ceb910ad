/*
 * Pairs an integer key with the name of one station.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class Station
    {
        public int StationKey { get; set; }
        public string StationName { get; set; }

    }
}
