/*
 * Pairs an integer key with the name of one oil type.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerOilType
    {
        public int OilTypeKey { get; set; }
        public string OilType { get; set; }
    }
}
