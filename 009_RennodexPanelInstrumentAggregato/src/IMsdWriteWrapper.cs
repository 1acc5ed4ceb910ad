using System;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.Instrument.Aggregator
{
    /// <summary>
    /// Writes one MSD instrument's scans with the chromatogram being written.
    /// </summary>
    internal interface IMsdWriteWrapper : IDisposable
    {
        IMSDInstrument Instrument { get; }
    }
}
