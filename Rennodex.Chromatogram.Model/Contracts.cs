using System;
using System.Threading.Tasks;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>An item that is looked up in a list by its identifier.</summary>
    public interface IIdItem
    {
        string Id { get; }
    }

    /// <summary>Identifier a plugin is exported under (see PluginExportAttribute).</summary>
    public interface IPluginMetadata
    {
        string Id { get; }
    }

    /// <summary>How a plugin is shown: place in the processing order, name, icon, group and description.</summary>
    public interface IPluginInfo
    {
        int Order { get; }
        string Name { get; }
        string Icon { get; }
        string Group { get; }
        string Description { get; }
    }

    /// <summary>Where a processing plugin reports to the data system.</summary>
    public interface ILog
    {
        void Error(string message, Exception exception);
        void Warn(string message, Action action);
    }

    /// <summary>A processing step the data system runs on a chromatogram package with the step's settings.</summary>
    public interface IProcessPlugin : IPluginInfo
    {
        void Run(PluginData data, Extras settings, ILog log, ParallelOptions parallelOptions);
    }

    /// <summary>A plugin that prepares its settings when its process is added to a chromatogram.</summary>
    public interface IPluginInit
    {
        void Init(PluginData data, Extras settings);
    }

    /// <summary>A plugin that gives the data system a control for editing its settings.</summary>
    public interface IEditPlugin
    {
        object GetUserControl(PluginData data, Extras settings);
    }

    /// <summary>Exports a plugin class to the data system under an identifier.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginExportAttribute : Attribute, IPluginMetadata
    {
        public PluginExportAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
