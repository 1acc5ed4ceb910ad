/*
 * Pairs an integer key with the name of one analysis operator.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class AnalysOperator
    {
        public int AnalysOperatorKey { get; set; }
        public string AnalysOperatorName { get; set; }
    }
}
