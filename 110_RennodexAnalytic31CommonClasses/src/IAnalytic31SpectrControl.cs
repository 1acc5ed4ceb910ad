/*
 * Contract for a view that shows a spectrum with its profile points, settings and progress text.
 */
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
    public interface IAnalytic31SpectrControl : IAnalytic31ViewControl
    {
        SpectrSettings SpectrSettings { get; set; }

        void SetSpectrum(SpectrResult spectr, ProfilePoints profile);

        void SetProgressText(string text);


    }
}
