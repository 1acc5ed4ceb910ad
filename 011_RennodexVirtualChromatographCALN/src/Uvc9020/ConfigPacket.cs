/*
 * Holds four device configuration values, two 16-bit and two 32-bit, and maps them to and from a
 * binary packet through the Wrapper passed to Serialize. The fields appear in the order of the
 * calls there. Each setter goes through SetProperty from the NotifyPropertyChanged base. The
 * packet is identified by a fixed Code, distinct from the other packet classes here, and by an id
 * string set at construction.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal class ConfigPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private ushort _cutWavelengthO;
        private ushort _cutWavelengthI;
        private uint _diiLampElapse;
        private uint _wLampElapse;

        /// <summary>
        /// Built once, on first read, from a fresh default-constructed instance; Lazy's default
        /// mode lets only one thread run the factory.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new ConfigPacket().Length());

        uint IPacket.Code => 590337;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // No offsets are given, so the call order sets the field order; reordering these lines
            // changes the packet layout.
            wrapper.AsUInt16(() => CutWavelengthO, v => CutWavelengthO = v);
            wrapper.AsUInt16(() => CutWavelengthI, v => CutWavelengthI = v);
            wrapper.AsUInt32(() => DIILampElapse, v => DIILampElapse = v);
            wrapper.AsUInt32(() => WLampElapse, v => WLampElapse = v);
        }

        [MeasuredParameter]
        public ushort CutWavelengthO
        {
            get { return _cutWavelengthO; }
            set { SetProperty(ref _cutWavelengthO, value); }
        }

        [MeasuredParameter]
        public ushort CutWavelengthI
        {
            get { return _cutWavelengthI; }
            set { SetProperty(ref _cutWavelengthI, value); }
        }

        [MeasuredParameter]
        public uint DIILampElapse
        {
            get { return _diiLampElapse; }
            set { SetProperty(ref _diiLampElapse, value); }
        }

        [MeasuredParameter]
        public uint WLampElapse
        {
            get { return _wLampElapse; }
            set { SetProperty(ref _wLampElapse, value); }
        }

        public ConfigPacket(string id = "ConfigPacket")
        {
            _id = id;
        }
    }
}
