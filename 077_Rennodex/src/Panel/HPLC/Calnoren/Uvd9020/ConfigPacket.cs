/*
 * Holds four measured detector values, two cut wavelengths and two lamp elapse values, and maps
 * them to and from a binary packet. One Serialize method serves both directions: each Wrapper call
 * pairs a getter with a setter, and only a ReaderWrapper pass raises Updated, so listeners hear
 * about freshly read values. Property setters go through SetProperty, so bound views see each
 * change.
 */
using System;
using System.Dynamic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    public class ConfigPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private ushort _cutWavelengthO;
        private ushort _cutWavelengthI;
        private uint _diiLampElapse;
        private uint _wLampElapse;

        public ConfigPacket(string id = nameof(ConfigPacket)) => _id = id;

        /// <summary>
        /// Computed once per type, on first use, from a default instance, so every ConfigPacket
        /// reports the same MaxLength.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new(() => new ConfigPacket().Length());


        [MeasuredParameter]
        public ushort CutWavelengthO
        {
            get => _cutWavelengthO;
            set => SetProperty(ref _cutWavelengthO, value);
        }

        [MeasuredParameter]
        public ushort CutWavelengthI
        {
            get => _cutWavelengthI;
            set => SetProperty(ref _cutWavelengthI, value);
        }

        [MeasuredParameter]
        public uint DIILampElapse
        {
            get => _diiLampElapse;
            set => SetProperty(ref _diiLampElapse, value);
        }

        [MeasuredParameter]
        public uint WLampElapse
        {
            get => _wLampElapse;
            set => SetProperty(ref _wLampElapse, value);
        }

        #region IPacket members

        uint IPacket.Code => 590337u;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        /// <summary>
        /// Field order here is the wire order: two 16-bit values, then two 32-bit values.
        /// Reordering these lines changes the layout.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt16(() => CutWavelengthO, v => CutWavelengthO = v);
            wrapper.AsUInt16(() => CutWavelengthI, v => CutWavelengthI = v);
            wrapper.AsUInt32(() => DIILampElapse, v => DIILampElapse = v);
            wrapper.AsUInt32(() => WLampElapse, v => WLampElapse = v);
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }


        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);

        #endregion //IPacket members
    }
}
