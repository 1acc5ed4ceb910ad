/*
 * Produces a file name from a subdirectory and a title.
 */
namespace Rennodex.Panel.Common
{
    public interface IFileNameService
    {
        string GetFileName(string subdir, string title);
    }
}
