/*
 * Pairs an integer key with the text of one increase factor.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class FactorIncrease
    {
        public int FactorKey { get; set; }
        public string Factor { get; set; }
    }
}
