/*
 * Declares how a project path and a chromatogram file name map to chromatogram and method paths.
 */
namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public interface IAnalyticPathConverter
    {
        string ChromatogramPath(string projectPath, string chromatogramFileName);

        string MethodPath(string projectPath, string chromatogramFileName);
    }

}
