/*
 * Finds concrete types assignable to T in assemblies loaded from .dll and .exe files whose names
 * contain "Scheduler", searching under the executing assembly's directory and all subfolders. The
 * assemblies are loaded once, on the first GetTypes call, and cached by lower-case file name.
 */
using System.IO;
using System.Reflection;

using Rennodex.Panel.Instrument.Aggregator.Helpers;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public static class TypesCollector
  {
    private static Dictionary<string, Assembly>? _assemblies;

    public static Type[] GetTypes<T>()
    {
      if (_assemblies == null)
      {
        _assemblies = GetAssemblies();
      }

      // T itself is included when it is concrete. Interfaces and abstract classes are dropped.
      return _assemblies.Values.SelectMany(assm => assm.GetTypes(), (assm, type) => type)
        .Where(t => !t.IsInterface && !t.IsAbstract && typeof(T).IsAssignableFrom(t)).ToArray();
    }

    private static Dictionary<string, Assembly> GetAssemblies()
    {
      // Files are ordered newest first, so when one file name sits in several folders, the most
      // recently written copy is loaded and the rest are skipped.
      var filesInfo = GetAssemblyFiles(GetWorkdir()).ToArray();
      Dictionary<string, Assembly> assembliesdictionary = new Dictionary<string, Assembly>();
      // This name test is case-sensitive, unlike the extension test.
      foreach (var finfo in filesInfo.Where(f => f.Name.Contains("Scheduler")))
      {
        try
        {
          if (!File.Exists(finfo.FullName))
            continue;
          if (assembliesdictionary.ContainsKey(finfo.Name.ToLower()))
            continue;
          // A file that fails to load is skipped silently by the empty catch.
          assembliesdictionary.Add(finfo.Name.ToLower(), Assembly.LoadFrom(finfo.FullName));
        }
        catch
        {
          
        }
      }

      return assembliesdictionary;
    }

    private static string GetWorkdir()
    {
      return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
    }

    private static IEnumerable<FileInfo> GetAssemblyFiles(string path)
    {
      // Extensions are compared in lower case, so ".DLL" and ".Exe" also match.
      return Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories)
        .Where(f => (Path.GetExtension(f) ?? "").ToLower().EndsWith(".dll") || (Path.GetExtension(f) ?? "").ToLower().EndsWith(".exe"))
        .Select(f => new FileInfo(f)).OrderByDescending(fi => fi.LastWriteTime);
    }
  }
}
