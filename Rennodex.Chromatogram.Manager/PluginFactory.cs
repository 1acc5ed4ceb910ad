using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Chromatogram.Manager
{
    /// <summary>
    /// The processing plugins and their settings editors found beside the program: every class of the assemblies in
    /// the program's folder that carries [PluginExport] and implements IPluginMetadata and IProcessPlugin or IEditPlugin,
    /// one instance each, under the id of its export. Found once, on first use.
    /// </summary>
    public static class PluginFactory
    {
        private static readonly Lazy<Type[]> ExportedTypes = new Lazy<Type[]>(FindExportedTypes);
        private static readonly Lazy<PluginCollection<IProcessPlugin>> LazyProcesses = new Lazy<PluginCollection<IProcessPlugin>>(() => Create<IProcessPlugin>());
        private static readonly Lazy<PluginCollection<IEditPlugin>> LazyEdits = new Lazy<PluginCollection<IEditPlugin>>(() => Create<IEditPlugin>());

        public static PluginCollection<IProcessPlugin> Processes
        {
            get { return LazyProcesses.Value; }
        }

        public static PluginCollection<IEditPlugin> Edits
        {
            get { return LazyEdits.Value; }
        }

        private static PluginCollection<T> Create<T>() where T : class
        {
            var plugins = new PluginCollection<T>();
            foreach (var type in ExportedTypes.Value.Where(t => typeof(T).IsAssignableFrom(t) && typeof(IPluginMetadata).IsAssignableFrom(t)))
            {
                try
                {
                    plugins.Add(type.GetCustomAttribute<PluginExportAttribute>().Id, (T)Activator.CreateInstance(type));
                }
                catch (Exception)
                {
                    // A plugin that can't be made here (e.g. an editor control off the UI thread) is left out.
                }
            }
            return plugins;
        }

        private static Type[] FindExportedTypes()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var types = new List<Type>();
            foreach (var file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                Type[] assemblyTypes;
                try
                {
                    assemblyTypes = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    assemblyTypes = ex.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                types.AddRange(assemblyTypes.Where(t => t.IsClass && !t.IsAbstract && IsExported(t)));
            }
            return types.ToArray();
        }

        private static bool IsExported(Type type)
        {
            try
            {
                return type.GetCustomAttribute<PluginExportAttribute>() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>Plugins under the ids they are exported under; looked up by a process or any other IPluginMetadata.</summary>
    public class PluginCollection<T> : IEnumerable<IPluginMetadata> where T : class
    {
        private readonly List<KeyValuePair<string, T>> _plugins = new List<KeyValuePair<string, T>>();

        /// <summary>The plugin exported under metadata's id; null when there is none.</summary>
        public T this[IPluginMetadata metadata]
        {
            get
            {
                if (metadata == null) return null;
                return _plugins.Where(p => p.Key == metadata.Id).Select(p => p.Value).FirstOrDefault();
            }
        }

        internal void Add(string id, T plugin)
        {
            _plugins.Add(new KeyValuePair<string, T>(id, plugin));
        }

        /// <summary>The plugins, each with its id.</summary>
        public IEnumerator<IPluginMetadata> GetEnumerator()
        {
            return _plugins.Select(p => (IPluginMetadata)p.Value).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
