/*
 * Two progress contracts: a plain percentage, and a percentage with a title. The distinct Ex names
 * let one class implement both.
 */
namespace Rennodex.Panel.Common.Helpers
{
    public interface IProgressViewer
    {
        double Percents { get; set; }
    }

    public interface IProgressViewerEx
    {
        double PercentsEx { get; set; }
        string TitleEx { get; set; }
    }
}
