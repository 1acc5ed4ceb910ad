using System.Reflection;

namespace Rennodex.Panel.Updater;

internal static class CommandLine
{
    private static readonly Dictionary<string, string>  Params;

    static CommandLine()
    {
        Params = new Dictionary<string, string>();
        FillParams();
    }
        
    /// <summary>
    /// "/name" stores "Exists"; "name=value" stores the value with every double quote removed. Keys
    /// are lowercased, and a repeated key keeps its last value.
    /// </summary>
    private static void FillParams()
    {
        foreach (var line in Environment.GetCommandLineArgs().Skip(1))
        {
            // /param
            if (line.IndexOf("/", StringComparison.Ordinal) == 0) Params[line.Substring(1).ToLower()] = "Exists";
            else
            {
                // param=value
                var index = line.IndexOf("=", StringComparison.Ordinal);
                // An argument that starts with "=" or has no "=" is ignored.
                if (index > 0) Params[line.Substring(0, index).ToLower()] = line.Substring(index + 1).Replace("\"", "");
            }
        }
    }
        
    private static string? GetParam(string key) => Params.TryGetValue(key.ToLower(), out var value) ? value : null;

    /// <summary>
    /// Strips the "get_" prefix of the calling getter, so the key is the property name:
    /// get_TargetPath reads "targetpath". Renaming a property changes its command-line key.
    /// </summary>
    private static string GetParam(MethodBase method) => GetParam(method.Name.Substring(4))!;

    public static string? DistributivePath => GetParam(MethodBase.GetCurrentMethod()!);

    public static string? TargetPath => GetParam(MethodBase.GetCurrentMethod()!);

    /// <summary>
    /// Установка нового ПО на Raspberry пи 4. Требуются зависимости - Renci.SshNet
    ///     /install дата файл .dat, который лежит рядом с этой программой. Этот файл будет загружен на малену.
    /// </summary>
    public static bool Install => GetParam(MethodBase.GetCurrentMethod()!) != null;
}
