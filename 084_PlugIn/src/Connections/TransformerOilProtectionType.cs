/*
 * Pairs an integer key with the name of one oil protection type.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerOilProtectionType
    {
        public int OilProtectionTypeKey { get; set; }
        public string OilProtectionType { get; set; }
    }
}
