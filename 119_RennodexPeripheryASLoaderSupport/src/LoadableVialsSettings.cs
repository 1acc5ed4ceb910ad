/*
 * Pairs a sample-loading flag with loadable vials.
 */
using System;

namespace Rennodex.Periphery.ASLoaderSupportiveDevice
{
    public class LoadableVialsSettings
    {
        public bool LoadSampleVial { get; set; }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public LoadableVial[] LoadableVials { get; set; } = Array.Empty<LoadableVial>();
    }
}
