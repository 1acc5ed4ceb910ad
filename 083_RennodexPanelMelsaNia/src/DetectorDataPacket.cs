using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Detector data sent by the chromatograph during a run: the detector type byte, then a fixed
    /// number of samples, each a signed 32-bit value in thousandths. On read Updated is raised once
    /// per sample, with SamplingValue holding that sample.
    /// </summary>
    class DetectorDataPacket : PacketBase, IExtraIdPacket
    {
        private readonly int _samplesCount;

        public DetectorDataPacket(DetectorType detectorType, int samplesCount)
        {
            DetectorType = detectorType;
            _samplesCount = samplesCount;
            Samples = new double[samplesCount];
        }

        protected override byte P => 0x00;

        protected override byte C => 0x85;

        public DetectorType DetectorType { get; private set; }

        /// <summary>
        /// The samples of the packet, in the order sent.
        /// </summary>
        public double[] Samples { get; }

        double _samplingValue;

        public double SamplingValue
        {
            get => _samplingValue;
            set => SetProperty(ref _samplingValue, value);
        }

        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => (byte)DetectorType, b => DetectorType = (DetectorType)b);
            for (var i = 0; i < _samplesCount; i++)
            {
                var index = i;
                wrapper.AsInt32(() => Samples[index] * 1000, d => Samples[index] = d / 1000.0);
            }

            if (wrapper is ReaderWrapper)
            {
                foreach (var sample in Samples)
                {
                    SamplingValue = sample;
                    RaiseUpdated();
                }
            }
        }

        public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
        {
            var type = DetectorType.None;
            wrapper.AsByte(() => 0, b => type = (DetectorType)b);
            wrapper.Back(1);
            return source.OfType<DetectorDataPacket>().FirstOrDefault(p => p.DetectorType == type);
        }
    }
}
