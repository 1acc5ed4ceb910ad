using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Rennodex.Panel.Plugin.Common
{
    /// <summary>
    /// Finds the types deriving from T in the plugin assemblies of the program's folder (or of
    /// SubFolder in it) whose file names pass FileFilter, or only in UseOnlyAssebly when it is set,
    /// creates the plugins and hands them out by IPluginMetadata.Id.
    /// </summary>
    public abstract class PluginManager<T> where T : class
    {
        private readonly Lazy<Type[]> _pluginTypes;
        private readonly Lazy<T[]> _singleInstances;

        protected PluginManager()
        {
            _pluginTypes = new Lazy<Type[]>(FindPluginTypes);
            _singleInstances = new Lazy<T[]>(CreatePlugins);
        }

        /// <summary>
        /// True: each plugin type is created once and the same object is handed out every time.
        /// False: every read of Plugins or of the indexer creates new plugin objects.
        /// </summary>
        protected bool IsSingleInstancePlugin { get; set; }

        /// <summary>
        /// Folder of the plugin assemblies inside the program's folder; null or empty for the
        /// program's folder itself.
        /// </summary>
        protected abstract string SubFolder { get; }

        /// <summary>
        /// When set, plugin types are taken from this assembly only and no files are scanned.
        /// </summary>
        protected virtual Assembly UseOnlyAssebly => null;

        /// <summary>
        /// Decides by the file name (without folder) whether an assembly file is scanned.
        /// </summary>
        protected abstract bool FileFilter(string fileName);

        protected abstract void OnError(Exception e, string message);

        protected abstract void OnDebug(string message);

        public IEnumerable<T> Plugins => IsSingleInstancePlugin ? _singleInstances.Value : CreatePlugins();

        /// <summary>
        /// The plugin with the given id, or null when there is none.
        /// </summary>
        public T this[string id] => Plugins.FirstOrDefault(p => p is IPluginMetadata metadata && metadata.Id == id);

        private T[] CreatePlugins()
        {
            var plugins = new List<T>();
            foreach (var type in _pluginTypes.Value)
            {
                try
                {
                    plugins.Add((T)Activator.CreateInstance(type));
                }
                catch (Exception e)
                {
                    OnError(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e,
                        $"Plugin {type.FullName} could not be created");
                }
            }
            return plugins.ToArray();
        }

        private Type[] FindPluginTypes()
        {
            return GetAssemblies()
                .SelectMany(GetTypes)
                .Where(IsPluginType)
                .Distinct()
                .ToArray();
        }

        private IEnumerable<Assembly> GetAssemblies()
        {
            var onlyAssembly = UseOnlyAssebly;
            if (onlyAssembly != null)
            {
                return new[] { onlyAssembly };
            }

            var folder = string.IsNullOrEmpty(SubFolder)
                ? AppContext.BaseDirectory
                : Path.Combine(AppContext.BaseDirectory, SubFolder);
            OnDebug($"Plugins of {typeof(T).Name} are searched in {folder}");

            var assemblies = new List<Assembly>();
            if (!Directory.Exists(folder))
            {
                return assemblies;
            }

            foreach (var file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (!FileFilter(Path.GetFileName(file)))
                {
                    continue;
                }

                try
                {
                    assemblies.Add(Assembly.LoadFrom(file));
                }
                catch (Exception e)
                {
                    OnError(e, $"Assembly {file} could not be loaded");
                }
            }
            return assemblies.Distinct();
        }

        private IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                OnError(e, $"Some types of {assembly.FullName} could not be loaded");
                return e.Types.Where(t => t != null);
            }
            catch (Exception e)
            {
                OnError(e, $"Types of {assembly.FullName} could not be read");
                return Type.EmptyTypes;
            }
        }

        private static bool IsPluginType(Type type)
        {
            return typeof(T).IsAssignableFrom(type)
                   && type.IsClass
                   && !type.IsAbstract
                   && !type.ContainsGenericParameters
                   && type.GetConstructor(Type.EmptyTypes) != null;
        }
    }
}
