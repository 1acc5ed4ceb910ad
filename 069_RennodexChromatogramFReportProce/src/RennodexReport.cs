/*
 * Extends a FastReport report so that creating one registers the ChannelGraph, ChromatogramGraphic
 * and Image objects under "ReportPage", with icons and names from resources, and carries a
 * settings object of type T.
 */
using FastReport;
using FastReport.Utils;
using Rennodex.Chromatogram.FReport.Process.Properties;
using Rennodex.Chromatogram.FReport.Process.Controls;

namespace Rennodex.Chromatogram.FReport.Process
{
    public class RennodexReport<T> : Report
    {
        public RennodexReport()
        {
            // RegisteredObjects is shared by the whole process, so each type is added only by the
            // first report created and later instances skip it instead of adding it twice.
            if (RegisteredObjects.FindObject(typeof(ChannelGraph)) == null)
            {
                RegisteredObjects.Add(typeof(ChannelGraph), "ReportPage", Resources.GraphIcon, Resources.ChannelGraphic);
            }

            if (RegisteredObjects.FindObject(typeof(ChromatogramGraphic)) == null)
            {
                RegisteredObjects.Add(typeof(ChromatogramGraphic), "ReportPage",
                    Resources.ChromatogramGraphIcon, Resources.ChromatogramGraphic);
            }

            if (RegisteredObjects.FindObject(typeof(Image)) == null)
            {
                RegisteredObjects.Add(typeof(Image), "ReportPage",
                    Resources.ShowImageIcon, Resources.Image);
            }
        }

        public T Settings { get; set; }
    }
}
