/*
 * Implements IPluginInit.Init and IProcessPlugin.Run explicitly for the noise, sensitivity and
 * checkup processes, so they can be reached only through those interfaces. Init builds a settings
 * object and discards it. Run builds a fresh one over the same extras and hands it, with the
 * chromatogram or package, to the matching calculation.
 */
using System.Threading.Tasks;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
    // The run and init halves of the three processing plugins: each builds its settings over the process's
    // extras (the settings' constructors write the defaults there) and runs its calculation on the package.

    public partial class NoiseProcess
    {
        void IPluginInit.Init(PluginData data, Extras settings)
        {
            // Constructed only for its side effect; the instance is not kept.
            new NoiseSettings(settings, data.Package.Chromatogram.Extras);
        }

        void IProcessPlugin.Run(PluginData data, Extras settings, ILog log, ParallelOptions parallelOptions)
        {
            var chromatogram = data.Package.Chromatogram;
            // Cancellation reaches the calculation as a callback that throws
            // OperationCanceledException once the token is cancelled. The calculation therefore
            // stops only at the points where it calls that callback.
            NoiseCalculation.Run(new ChromatogramWrapper(chromatogram), new NoiseSettings(settings, chromatogram.Extras),
                () => parallelOptions.CancellationToken.ThrowIfCancellationRequested());
        }
    }

    public partial class SensitivityProcess
    {
        void IPluginInit.Init(PluginData data, Extras settings)
        {
            new SensitivitySettings(settings, data.Package.Chromatogram.Extras);
        }

        void IProcessPlugin.Run(PluginData data, Extras settings, ILog log, ParallelOptions parallelOptions)
        {
            var package = data.Package;
            // Unlike the other two calculations, sensitivity also gets the raw extras, the
            // parallel options and the log instead of a cancel callback.
            SensitivityCalculation.Run(package, settings, new SensitivitySettings(settings, package.Chromatogram.Extras), parallelOptions, log);
        }
    }

    public partial class CheckupProcess
    {
        void IPluginInit.Init(PluginData data, Extras settings)
        {
            // Checkup settings are built over the whole chromatogram rather than its extras alone.
            new CheckupSettings(settings, data.Package.Chromatogram);
        }

        void IProcessPlugin.Run(PluginData data, Extras settings, ILog log, ParallelOptions parallelOptions)
        {
            var package = data.Package;
            CheckupCalculation.Run(package, new CheckupSettings(settings, package.Chromatogram),
                () => parallelOptions.CancellationToken.ThrowIfCancellationRequested());
        }
    }
}
