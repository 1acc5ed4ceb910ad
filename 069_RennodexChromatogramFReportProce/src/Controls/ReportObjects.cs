namespace Rennodex.Chromatogram.FReport.Process.Controls
{
    // Report objects RennodexReport adds to the report designer: a channel's graph, the chromatogram's graph and an
    // image. Their drawing code is not in the repository; the types are what the designer registers.

    public class ChannelGraph
    {
    }

    public class ChromatogramGraphic
    {
    }

    public class Image
    {
    }
}
