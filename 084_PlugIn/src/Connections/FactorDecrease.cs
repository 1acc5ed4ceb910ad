/*
 * Pairs an integer key with the text of one decrease factor.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class FactorDecrease
    {
        public int FactorKey { get; set; }
        public string Factor { get; set; }
    }
}
