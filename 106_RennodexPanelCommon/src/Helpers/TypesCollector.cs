using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Concrete types assignable to T from the program's own assemblies: the .dll and .exe files
    /// whose names contain "Rennodex" in the program folder and its subfolders (plugins included).
    /// </summary>
    public static class TypesCollector
    {
        private static Dictionary<string, Assembly> _assemblies;

        public static Type[] GetTypes<T>()
        {
            _assemblies ??= GetAssemblies();

            return _assemblies.Values.SelectMany(GetLoadableTypes)
                .Where(t => !t.IsInterface && !t.IsAbstract && typeof(T).IsAssignableFrom(t))
                .Distinct()
                .ToArray();
        }

        private static Dictionary<string, Assembly> GetAssemblies()
        {
            // Newest file first, so when two files share a name the most recently written one is
            // loaded; names are compared without case.
            var assemblies = new Dictionary<string, Assembly>();
            foreach (var file in GetAssemblyFiles(AppContext.BaseDirectory))
            {
                var key = file.Name.ToLowerInvariant();
                if (assemblies.ContainsKey(key))
                {
                    continue;
                }
                try
                {
                    assemblies.Add(key, Assembly.LoadFrom(file.FullName));
                }
                catch
                {
                    // Not a loadable assembly: it gives no types.
                }
            }

            return assemblies;
        }

        private static IEnumerable<FileInfo> GetAssemblyFiles(string path)
        {
            return Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories)
                .Where(f => Path.GetFileName(f).IndexOf("Rennodex", StringComparison.InvariantCultureIgnoreCase) >= 0 &&
                            (f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.LastWriteTime);
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch
            {
                return Enumerable.Empty<Type>();
            }
        }
    }
}
