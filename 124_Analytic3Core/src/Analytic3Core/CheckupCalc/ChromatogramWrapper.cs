/*
 * Wraps a chromatogram, and optionally a noise chromatogram, for the checkup calculation. Channels
 * pairs each integrable channel with the noise channel of the same name, and Peaks flattens the
 * peaks of those channels. Both lists are built on first access and then cached, so later changes
 * to the chromatogram's channels are not reflected. Graph bounds and message texts are kept in the
 * chromatogram's Extras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Analytic3Core.CheckupCalc.Helpers;
using Rennodex.Chromatogram.Model;
using Channel = Rennodex.Chromatogram.Model.Channel;
using Chromatogram = Rennodex.Chromatogram.Model.Chromatogram;

namespace Analytic3Core.CheckupCalc
{
    [Serializable]
    public class ChromatogramWrapper : WrapperBase
    {
        /// <summary>
        /// The wrapped chromatogram; its Extras hold every value this class stores.
        /// </summary>
        public Chromatogram Chromatogram { get; private set; }

        public ChromatogramWrapper NoiseChromatogram { get; private set; }

        /// <summary>
        /// With this constructor NoiseChromatogram stays null, so every channel wrapper gets a null
        /// noise channel.
        /// </summary>
        public ChromatogramWrapper(Chromatogram chromatogram)
        {
            Chromatogram = chromatogram;
        }

        public ChromatogramWrapper(Chromatogram chromatogram, Chromatogram noiseChromatogram)
        {
            Chromatogram = chromatogram;
            // A null noise chromatogram leaves NoiseChromatogram null instead of wrapping it.
            NoiseChromatogram = noiseChromatogram == null ? null : new ChromatogramWrapper(noiseChromatogram);
        }

        /// <summary>
        /// Cache filled by the Channels getter.
        /// </summary>
        private List<ChannelWrapper> _channels;
        public List<ChannelWrapper> Channels
        {
            get
            {
                // Non-integrable channels are skipped. The noise channel is the first one whose
                // Name matches exactly, with case counting, or null when none does.
                return _channels ?? (_channels =
                    Chromatogram.Channels
                    .Where(channel => channel.IsIntegrable)
                    .Select(
                        channel =>
                        new ChannelWrapper(channel,
                            NoiseChromatogram == null
                                ? null
                                : NoiseChromatogram.Chromatogram.Channels.FirstOrDefault(ch => ch.Name == channel.Name),
                            this)
                            ).ToList());
            }
        }

        private IEnumerable<PeakWrapper> _peaks;
        public IEnumerable<PeakWrapper> Peaks
        {
            get
            {
                if (_peaks == null)
                {
                    // Peaks are concatenated in channel order, so channels with 2 and 3 peaks give
                    // a five-element array.
                    _peaks = Channels.SelectMany(channelWrapper => channelWrapper.Peaks, (channelWrapper, peakWrapper) => peakWrapper).ToArray();
                }
                return _peaks;
            }
        }

        /// <summary>
        /// Reading Channels here builds the channel cache if it was not built yet.
        /// </summary>
        public override void Clear(Type clearableAttributeType)
        {
            base.Clear(clearableAttributeType);
            foreach (var channel in Channels)
            {
                channel.Clear(clearableAttributeType);
            }
        }

        public double GraphMinX
        {
            // usePrefix is false, so the key is the bare property name, such as "GraphMinX"; 0.0
            // is returned while it is unset.
            get { return MethodBase.GetCurrentMethod().GetValue(Chromatogram.Extras, 0.0, false); }
            set { MethodBase.GetCurrentMethod().Setvalue(Chromatogram.Extras, value, string.Empty, false);  }
        }

        public double GraphMaxX
        {
            get { return MethodBase.GetCurrentMethod().GetValue(Chromatogram.Extras, 0.0, false); }
            set { MethodBase.GetCurrentMethod().Setvalue(Chromatogram.Extras, value, string.Empty, false); }
        }

        public double GraphMinY
        {
            get { return MethodBase.GetCurrentMethod().GetValue(Chromatogram.Extras, 0.0, false); }
            set { MethodBase.GetCurrentMethod().Setvalue(Chromatogram.Extras, value, string.Empty, false); }
        }

        public double GraphMaxY
        {
            get { return MethodBase.GetCurrentMethod().GetValue(Chromatogram.Extras, 0.0, false); }
            set { MethodBase.GetCurrentMethod().Setvalue(Chromatogram.Extras, value, string.Empty, false); }
        }

        /// <summary>
        /// Passed through from the chromatogram without caching.
        /// </summary>
        public ChromatogramSample Sample { get { return Chromatogram.Sample; } }

        public string SensitivityMessages
        {
            // An empty string is returned while no message is stored; the setter stores a display
            // description with the text.
            get { return GetValue(MethodBase.GetCurrentMethod(), this.Chromatogram.Extras, string.Empty); }
            set
            {
                this.Setvalue(MethodBase.GetCurrentMethod(), this.Chromatogram.Extras, value,
                    "Сообщения процесса оценки чувствительности анализа");
            }
        }

        public string CheckupMessages
        {
            get { return GetValue(MethodBase.GetCurrentMethod(), this.Chromatogram.Extras, string.Empty); }
            set
            {
                this.Setvalue(MethodBase.GetCurrentMethod(), this.Chromatogram.Extras, value,
                    "Сообщения процесса поверки");
            }
        }
    }
}
