using System;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Asks the user for a file through the delegate the program sets (subfolder, title); without
    /// one there is no file (null).
    /// </summary>
    public static class FileNameHelper
    {
        public static Func<string, string, string> GetOpenFileNameDelegate { get; set; }

        public static string GetOpenFileName(string subdir, string title)
        {
            return GetOpenFileNameDelegate?.Invoke(subdir, title);
        }
    }
}
