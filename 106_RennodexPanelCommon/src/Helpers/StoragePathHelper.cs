/*
 * Resolves storage folder paths at type initialization: the data folder from the command line or
 * "data", a temp-data folder that falls back to it, and Temp and Scheduler subfolders under it.
 */
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common.Helpers;

public static class StoragePathHelper
{
    private const string DataFolderName = "data";

    public static string DataFolder = CommandLine.data_dir ?? DataFolderName;
    public static string TempDataFolder = CommandLine.TempData_dir ?? DataFolder;
    /// <summary>
    /// Built from DataFolder's initial value, so assigning DataFolder later does not change Temp or
    /// SchedulerSettings.
    /// </summary>
    public static string Temp = Path.Combine(DataFolder, "Temp");
    public static string SchedulerSettings = Path.Combine(DataFolder, "Scheduler");
}
