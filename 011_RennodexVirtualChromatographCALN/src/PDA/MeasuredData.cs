/*
 * Holds the latest detector readings in three float buffers: eight MwAbsorbance channels and
 * 200-element PdaAbsorbance and PdaIntensity blocks. Each Fill method reads values through a
 * ReaderWrapper, stores them multiplied by 1000 and then raises a change notification. The two
 * block buffers are locked on themselves, and their getters return copies.
 */
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

#pragma warning disable 67

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{

    internal class MeasuredData : NotifyPropertyChanged
    {
        public const uint DataBlockSize = 200;
        public const uint OneScanSize = 800;
        public const int ChannelsCount = 8;

        private readonly float[] _sigPdaIntensity = new float[DataBlockSize];

        private readonly float[] _sigPdaAbsorbance = new float[DataBlockSize];

        private readonly float[] _sigMwAbsorbance = new float[ChannelsCount];

        public void FillMwAbsorbance(ReaderWrapper reader)
        {
            for (var i = 0; i < ChannelsCount; i++)
            {
                var tmp = i;
                // Each value read is stored times 1000, so a reading of 0.0042 is kept as 4.2.
                reader.AsSingle(() => _sigMwAbsorbance[tmp], v => _sigMwAbsorbance[tmp] = v * 1000);
            }
            RaisePropertyChanged(nameof(MwAbsorbance));
        }

        /// <summary>
        /// Fills one DataBlockSize window that begins at element start of a sequence holding size
        /// values, and zeroes the slots past the end without reading for them. With start 600 and
        /// size 700, slots 0–99 are read and slots 100–199 are set to 0.
        /// </summary>
        public void FillPdaAbsorbance(ReaderWrapper reader, uint start, uint size)
        {
            lock (_sigPdaAbsorbance)
            {
                for (uint i = 0; i < DataBlockSize; i++)
                {
                    var index = start + i;
                    if (size <= index)
                        _sigPdaAbsorbance[i] = 0;
                    else
                        reader.AsSingle(() => _sigPdaAbsorbance[i], v => _sigPdaAbsorbance[i] = v * 1000);
                }

                RaisePropertyChanged(nameof(PdaAbsorbance));
            }
        }

        public void FillPdaIntensity(ReaderWrapper reader, uint start, uint size)
        {
            lock (_sigPdaIntensity)
            {
                for (uint i = 0; i < DataBlockSize; i++)
                {
                    var index = start + i;
                    if (size <= index)
                        _sigPdaIntensity[i] = 0;
                    else
                        reader.AsSingle(() => _sigPdaIntensity[i], v => _sigPdaIntensity[i] = v * 1000);
                }

                RaisePropertyChanged(nameof(PdaIntensity));
            }
        }

        [MeasuredParameter(Alias = nameof(MwAbsorbance))]
        public float[] MwAbsorbance => _sigMwAbsorbance;

        [MeasuredParameter(Alias = nameof(PdaAbsorbance))]
        public float[] PdaAbsorbance
        {
            get
            {
                // Copying under the same lock the fill holds means no caller gets a block that is
                // only half refilled.
                lock (_sigPdaAbsorbance)
                    return (float[])_sigPdaAbsorbance.Clone();
            }
        }

        [MeasuredParameter(Alias = nameof(PdaIntensity))]
        public float[] PdaIntensity
        {
            get
            {
                lock (_sigPdaIntensity)
                    return (float[])_sigPdaIntensity.Clone();
            }
        }
    }
}
