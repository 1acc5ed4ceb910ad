using System.Collections.Generic;

namespace Rennodex.Converter.CommonTypes.CommonPlugins
{
    /// <summary>The project-type plugin a project was opened with: the project (its folder) and its type.</summary>
    public class ProjectPlugin
    {
        public ProjectPlugin(string id, int projectTypeId)
        {
            Id = id;
            ProjectTypeId = projectTypeId;
        }

        public string Id { get; private set; }
        public int ProjectTypeId { get; private set; }
    }

    /// <summary>The projects opened so far, each with the plugin of its project type, by project path.</summary>
    public class PluginsManager
    {
        private static readonly PluginsManager _instance = new PluginsManager();
        private readonly Dictionary<string, ProjectPlugin> _plugins = new Dictionary<string, ProjectPlugin>();

        public static PluginsManager Instance
        {
            get { return _instance; }
        }

        /// <summary>Forgets the projects opened.</summary>
        public static void Clear()
        {
            lock (_instance._plugins) _instance._plugins.Clear();
        }

        public void Register(ProjectPlugin plugin)
        {
            lock (_plugins) _plugins[plugin.Id] = plugin;
        }

        /// <summary>The plugin of the project; KeyNotFoundException when the project was not opened.</summary>
        public ProjectPlugin GetPluginById(string id)
        {
            lock (_plugins) return _plugins[id];
        }
    }
}
