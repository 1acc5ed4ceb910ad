using System;
using System.Linq;
using System.Threading.Tasks;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Chromatogram.Manager
{
    /// <summary>Told when a run ends: the data with the processed package (null when the run failed), the failure, and the id of the chromatogram run.</summary>
    public delegate void ProcessCallback(PluginData data, AggregateException exception, string chromatogramId);

    /// <summary>
    /// Runs the processes of a package: each enabled process of PluginData.Processes, in the order of its plugin
    /// (IPluginInfo.Order), by the plugin PluginFactory found under the process's id, with the process's settings.
    /// The plugins report to Messages; a process whose plugin is not found is reported there as an error.
    /// </summary>
    public class ProcessEngine
    {
        private static readonly ProcessEngine _instance = new ProcessEngine();

        public static ProcessEngine Instance
        {
            get { return _instance; }
        }

        public Messages Messages { get; private set; } = new Messages();

        /// <summary>Runs the processes on a worker thread, then calls callback there.</summary>
        public void RunAsync(PluginData data, ProcessCallback callback)
        {
            var chromatogramId = data.Package.Chromatogram.Id;
            Task.Factory.StartNew(() => Run(data)).ContinueWith(task =>
            {
                if (callback != null) callback(task.IsFaulted ? null : data, task.Exception, chromatogramId);
            });
        }

        private void Run(PluginData data)
        {
            var steps = data.Processes.Where(p => p.IsEnabled)
                .Select(p => new { Process = p, Plugin = PluginFactory.Processes[p] })
                .ToList();
            foreach (var step in steps.Where(s => s.Plugin == null))
            {
                Messages.Error(string.Format("Процесс {0} не найден", step.Process.Id), null);
            }
            var options = new ParallelOptions();
            foreach (var step in steps.Where(s => s.Plugin != null).OrderBy(s => s.Plugin.Order))
            {
                step.Plugin.Run(data, step.Process.Extras, Messages, options);
            }
        }
    }
}
