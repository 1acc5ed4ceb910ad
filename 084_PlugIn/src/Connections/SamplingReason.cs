/*
 * Pairs an integer key with the text of one sampling reason.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class SamplingReason
    {
        public int SamplingReasonKey { get; set; }
        public string SamplingReasonName { get; set; }
    }
}
