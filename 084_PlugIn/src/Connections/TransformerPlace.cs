/*
 * Forms the middle level of a station, place and transformer hierarchy: a place that belongs to a
 * station through StationKey and holds its transformers as TransformerTree entries.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerPlace
    {
        public int PlaceKey { get; set; }
        public string Place { get; set; }
        public int StationKey { get; set; }
        /// <summary>
        /// The list is not initialized here, so it stays null until a caller assigns one.
        /// </summary>
        public List<TransformerTree> Transformers { get; set; }
    }
}
