/*
 * Groups a channel with both proxy arrays, which start as null, and two unsigned words named Panel
 * and Analytic.
 */
namespace Rennodex.Panel.Diagnostics.Proxy
{
    public class GlobalErrorSettingsProxy
    {
        public int Channel { get; set; }

        public DiagnosticParamProxy[] Params { get; set; }

        public AnalyticDiagnosticParamProxy[] AnalyticParams { get; set; }

        public uint Panel { get; set; }

        public uint Analytic { get; set; }
    }
}
