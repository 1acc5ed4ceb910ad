/*
 * Holds a solvent washing vial's number, volume, fill volume and repeat count, raising change
 * notifications through the inherited SetProperty and producing a one-line text summary.
 */
using Rennodex.Analytic31.CommonClasses;
using System;
using System.Runtime.Serialization;

namespace Rennodex.Periphery.AS2M24
{
    [Serializable]
    public class SolventWashingVialSettings : BasePropertyChanged
    {
        public const string VialStr = "Vial";
        [DataMember]
        public ushort Vial
        {
            get { return _vial; }
            // Passes 1 and 255 to SetProperty as bounds, while the backing field starts at 0 until
            // a value is set.
            set => SetProperty(ref _vial, value, VialStr, (ushort)1, (ushort)255);
        }
        private ushort _vial;

        private double _volume = 5;
        public const string VolumeStr = nameof(Volume);
        [DataMember]
        public double Volume
        {
            get => _volume;
            set => SetProperty(ref _volume, value, VolumeStr);
        }

        /// <summary>
        /// The defaults of 5 and 8 apply to each newly constructed instance.
        /// </summary>
        private double _filVolume = 8;
        public const string FillVolumeStr = nameof(FillVolume);
        [DataMember]
        public double FillVolume
        {
            get => _filVolume;
            set => SetProperty(ref _filVolume, value, FillVolumeStr);
        }

        private int _count = 1;
        public const string CountStr = nameof(Count);
        [DataMember]
        public int Count
        {
            get => _count;
            // Passes 0 and 100 to SetProperty as bounds; the count starts at 1.
            set => SetProperty(ref _count, value, CountStr, 0, 100);
        }

        /// <summary>
        /// With vial 3 and the defaults this gives "#3; vol: 5; fill: 8; count: 1".
        /// </summary>
        public override string ToString() => 
            $"#{Vial}; vol: {Volume}; fill: {FillVolume}; count: {Count}";
    }
}
