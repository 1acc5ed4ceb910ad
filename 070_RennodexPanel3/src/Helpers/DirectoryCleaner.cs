/*
 * Deletes files not written for a given number of days anywhere under a directory, depth first,
 * then removes each directory left empty, the starting directory included.
 */
using System;
using System.IO;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers;

public static class DirectoryCleaner
{
    public static void Clean(string targetDirectory, int days)
    {
        // A blank or missing path does nothing and logs nothing.
        if (string.IsNullOrWhiteSpace(targetDirectory) || !Directory.Exists(targetDirectory))
            return;
        EventsLogger.Info(nameof(DirectoryCleaner), "Start cleaning");
        ExecuteClean(targetDirectory, days);
        EventsLogger.Info(nameof(DirectoryCleaner), "Cleaning finished");
    }

    private static void ExecuteClean(string currentDirectory, int days)
    {
        // Any exception silently ends work on this directory, while the parent's loop carries on.
        try
        {
            var folders = Directory.GetDirectories(currentDirectory);
            // Children go first, so folders they empty are gone before the parent checks whether
            // it is empty.
            foreach (var folder in folders)
                ExecuteClean(folder, days);

            var files = Directory.GetFiles(currentDirectory);
            // For example, with days=7 every file last written more than seven days ago in UTC is
            // deleted.
            var border = DateTime.UtcNow.AddDays(-days);
            foreach (var file in files)
            {
                var info = new FileInfo(file);
                if (info.LastWriteTimeUtc < border)
                    info.Delete();
            }

            if (Directory.GetFileSystemEntries(currentDirectory).Length == 0)
                Directory.Delete(currentDirectory);
        }
        catch { }
    }
}
