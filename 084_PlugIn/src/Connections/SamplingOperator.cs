/*
 * Pairs an integer key with the name of one sampling operator.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class SamplingOperator
    {
        public int SamplingOperatorKey { get; set; }
        public string SamplingOperatorName { get; set; }

    }
}
