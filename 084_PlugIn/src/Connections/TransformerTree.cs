/*
 * Forms the leaf of the hierarchy as a transformer key and name pair.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerTree
    {
        public int TransformerKey { get; set; }
        public string TransformerName { get; set; }
    }
}
