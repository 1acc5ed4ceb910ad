/*
 * Forms the top level of the hierarchy: a station whose Places list is null until it is assigned.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerStation
    {
        public int StationKey { get; set; }
        public string Station { get; set; }
        public List<TransformerPlace> Places { get; set; }
    }
}
