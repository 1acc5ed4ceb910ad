/*
 * Pairs an integer key with the name of one plant.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerPlant
    {
        public int PlantnKey { get; set; }
        public string Plant { get; set; }
    }
}
