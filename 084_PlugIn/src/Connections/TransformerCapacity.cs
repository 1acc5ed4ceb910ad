/*
 * Pairs an integer key with a transformer capacity held as text.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerCapacity
    {
        public int CapacityKey { get; set; }
        public string Capacity { get; set; }
    }
}
