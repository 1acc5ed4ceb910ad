/*
 * Runs PluginManager against the test output folder itself. SubFolder is empty, a file passes when
 * its name contains the filter text in any case, and the indexer returns the plugin with a given
 * Id. SamplePlugin is found because it is a public type in this assembly that implements both
 * plugin interfaces. Errors are collected so a test can assert that none occurred.
 */
using Rennodex.Panel.Plugin.Common;
using Xunit;

namespace Rennodex.Tests.Communication;

public class PluginManagerTests
{
    /// <summary>
    /// A plugin the managers below find in this test assembly, which sits in the output folder.
    /// </summary>
    public class SamplePlugin : IPluginInfo, IPluginMetadata
    {
        public string Id => "Sample";
        public string Name => "Sample plugin";
    }

    private class TestsFolderManager : PluginManager<IPluginMetadata>
    {
        private readonly string _nameFilter;

        public TestsFolderManager(string nameFilter, bool singleInstance)
        {
            _nameFilter = nameFilter;
            IsSingleInstancePlugin = singleInstance;
        }

        public List<string> Errors { get; } = new();

        /// <summary>
        /// An empty subfolder makes the manager search the base folder.
        /// </summary>
        protected override string SubFolder => "";

        protected override bool FileFilter(string fileName) =>
            fileName != null && fileName.IndexOf(_nameFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;

        protected override void OnError(Exception e, string message) => Errors.Add(message);

        protected override void OnDebug(string message)
        {
        }
    }

    [Fact]
    public void FindsAndCreatesPluginFromAssemblyInOutputFolderByFilter()
    {
        var manager = new TestsFolderManager("Rennodex.Tests", singleInstance: true);

        var plugin = manager["Sample"];

        Assert.IsType<SamplePlugin>(plugin);
        // With single instance on, every lookup returns the same object.
        Assert.Same(plugin, manager["Sample"]);
        // An unknown Id yields null.
        Assert.Null(manager["Missing"]);
        Assert.Empty(manager.Errors);
    }

    [Fact]
    public void FilterRejectingTheFileFindsNothing()
    {
        var manager = new TestsFolderManager("NoSuchAssemblyName", singleInstance: true);

        Assert.Empty(manager.Plugins);
    }

    [Fact]
    public void WithoutSingleInstanceEachReadCreatesNewPlugins()
    {
        var manager = new TestsFolderManager("Rennodex.Tests", singleInstance: false);

        // Without single instance, each lookup builds a new object.
        Assert.NotSame(manager["Sample"], manager["Sample"]);
    }
}
