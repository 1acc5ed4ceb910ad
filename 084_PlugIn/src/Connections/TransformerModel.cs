/*
 * Pairs an integer key with the name of one transformer model.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerModel
    {
        public int ModelKey { get; set; }
        public string Model { get; set; }
    }
}
