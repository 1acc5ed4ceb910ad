/*
 * Stores one named report under a key, with its content held as a single string.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class Report
    {
        public int ReportKey { get; set; }     
        public string ReportName { get; set; }
        public string ReportData { get; set; }

    }
}
