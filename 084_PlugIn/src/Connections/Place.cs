/*
 * Pairs an integer key with the name of one place.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class Place
    {
        public int PlaceKey { get; set; }
        public string PlaceName { get; set; }
    }
}
