/*
 * Describes one timed detector event (time, two wavelengths, lamp switches, cut filter, polarity,
 * auto-zero and mark-out) and converts it to and from binary. Properties notify through
 * SetProperty. Serialize walks the fields in a fixed order for both reading and writing, logs
 * WavelengthA on each pass, and raises Updated only after a read. SetupPacket embeds an instance
 * of this class as InitEvent.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    [Serializable]
    public class EventPacket : NotifyPropertyChanged, IPacket
    {
        #region Properties
        
        private readonly string _id;
        private float _time;
        private ushort _wavelengthA;
        private ushort _wavelengthB;
        private bool _diiLamp;
        private bool _wLamp;
        private CutFilter _cutFilter;
        private bool _negativePolarity;
        private bool _autoZero;
        private Markout _markout;

        public EventPacket(string id = nameof(EventPacket)) => _id = id;

        /// <summary>
        /// Lazily measured once from a default instance and shared by all EventPackets.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new(() => new EventPacket().Length());


        [AssignedParameter]
        public float Time
        {
            get => _time;
            set => SetProperty(ref _time, value);
        }

        [AssignedParameter]
        public ushort WavelengthA
        {
            get => _wavelengthA;
            set => SetProperty(ref _wavelengthA, value);
        }

        [AssignedParameter]
        public ushort WavelengthB
        {
            get => _wavelengthB;
            set => SetProperty(ref _wavelengthB, value);
        }

        [AssignedParameter]
        public bool DIILamp
        {
            get => _diiLamp;
            set => SetProperty(ref _diiLamp, value);
        }

        [AssignedParameter]
        public bool WLamp
        {
            get => _wLamp;
            set => SetProperty(ref _wLamp, value);
        }

        [AssignedParameter]
        public CutFilter CutFilter
        {
            get => _cutFilter;
            set => SetProperty(ref _cutFilter, value);
        }


        [AssignedParameter]
        public bool NegativePolarity
        {
            get => _negativePolarity;
            set => SetProperty(ref _negativePolarity, value);
        }

        [AssignedParameter]
        public bool AutoZero
        {
            get => _autoZero;
            set => SetProperty(ref _autoZero, value);
        }

        [AssignedParameter]
        public Markout Markout
        {
            get => _markout;
            set => SetProperty(ref _markout, value);
        }
        #endregion

        #region IPacket members

        uint IPacket.Code => 590339u;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        /// <summary>
        /// Wire order is a 32-bit float, two 16-bit values, then six single-byte fields, with each
        /// bool and enum stored in one byte. SetupPacket seeks to offset 24 for InitEvent and to
        /// offset 40 for its next field, so any added field must still fit within those 16 bytes.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => Time, v => Time = v);
            wrapper.AsUInt16(() => WavelengthA, v => WavelengthA = v);
            wrapper.AsUInt16(() => WavelengthB, v => WavelengthB = v);
            wrapper.AsByte(() => DIILamp, v => DIILamp = v);
            wrapper.AsByte(() => WLamp, v => WLamp = v);
            wrapper.AsByte(() => CutFilter, v => CutFilter = v);
            wrapper.AsByte(() => NegativePolarity, v => NegativePolarity = v);
            wrapper.AsByte(() => AutoZero, v => AutoZero = v);
            wrapper.AsByte(() => Markout, v => Markout = v);
            // Runs for readers and writers alike after all fields are handled, so on a read it
            // logs the value just received.
            EventsLogger.Info(this, "{0} WavelengthA = {1}",wrapper, WavelengthA);
            // Updated fires only after every field is assigned, so handlers see a complete event
            // rather than a partly read one.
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
