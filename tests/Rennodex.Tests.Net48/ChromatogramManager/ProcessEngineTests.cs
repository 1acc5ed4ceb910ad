/*
 * Runs chromatogram processes through the shared ProcessEngine.Instance and checks what they
 * report. Run turns the callback-based RunAsync into a blocking call with a TaskCompletionSource.
 * One test runs the noise process on a linear ramp and checks the drift it writes into the
 * channel. The other asks for a process name that resolves to nothing and looks for an error
 * message naming it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Xunit;

namespace Rennodex.Tests.Net48.ChromatogramManager
{
    public class ProcessEngineTests
    {
        private static Tuple<PluginData, AggregateException> Run(ChromatogramPackage package, string processId)
        {
            var done = new TaskCompletionSource<Tuple<PluginData, AggregateException>>();
            var data = new PluginData { Package = package, Processes = new Processes { new Process(processId) } };
            // The callback completes the source, and a second callback for the same run would make
            // SetResult throw.
            ProcessEngine.Instance.RunAsync(data, (result, exception, id) => done.SetResult(Tuple.Create(result, exception)));
            // Wait returns false after 60 s, so a callback that never comes fails the test instead
            // of hanging it.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)));
            return done.Task.Result;
        }

        [Fact]
        public void NoiseProcess_FoundBesideProgram_RunsOnPackage()
        {
            // 2 min at 10 Hz of a ramp 1000 + 0.5·i mV: the noise plugin writes the drift into the channel's samples.
            var channel = new Channel { Name = "Fid" };
            channel.Samples.Frequency = 10;
            channel.Samples.Data = Enumerable.Range(0, 1200).Select(i => 1000 + 0.5 * i).ToArray();
            var package = new ChromatogramPackage();
            package.Chromatogram.Channels.Add(channel);

            var result = Run(package, "Rennodex.Chromatogram.Noise.Process");

            Assert.Null(result.Item2);
            Assert.Same(package, result.Item1.Package);
            // The expected value is a rise of 0.599 over 1199 sample steps at 10 samples per
            // second, scaled to an hour: 0.599 / 1199 · 10 · 3600 ≈ 17.985, compared to 9 decimal
            // places.
            Assert.Equal((1.599 - 1.0) / 1199 * 10 * 3600, channel.Samples.Calculation.DriftVoltage, 9);
        }

        [Fact]
        public void UnknownProcess_ReportedAsError()
        {
            var result = Run(new ChromatogramPackage(), "Rennodex.Chromatogram.Nothing.Process");

            Assert.NotNull(result.Item1);
            // Messages is shared across runs, so it is read under its SyncRoot. The check looks
            // for any error naming this process, not only the latest entry.
            lock (ProcessEngine.Instance.Messages.SyncRoot)
            {
                Assert.Contains(ProcessEngine.Instance.Messages, m => m.Type == MessageType.Error && m.Description.Contains("Rennodex.Chromatogram.Nothing.Process"));
            }
        }
    }
}
