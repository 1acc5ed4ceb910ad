using System;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Folders of the running program.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// The folder the program was started from (its binaries); settings files are kept there.
        /// </summary>
        public static string GetAppFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
