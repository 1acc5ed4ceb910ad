/*
 * Describes one program event line: time, two wavelengths, lamp switches, cut filter, polarity,
 * auto-zero and mark output. Serialize maps these to a binary packet in the fixed order of its
 * calls. SetupPacket embeds one instance as its InitEvent at offset 24, so this class serves both
 * as a standalone packet with its own Code and as a nested composite. Every setter goes through
 * SetProperty, and each Serialize pass writes one log line.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    /// <summary>
    /// Marks the type for .NET runtime serialization, which is separate from the byte layout
    /// produced by Serialize.
    /// </summary>
    [Serializable]
    internal class EventPacket : NotifyPropertyChanged, IPacket
    {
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

        /// <summary>
        /// Measured from a default instance built on first use; the id takes no part in Serialize,
        /// so the default id is enough.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new EventPacket().Length());

        uint IPacket.Code => 590339;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Fields follow each other with no Seek, so this order is the layout: a
            // single-precision time, two 16-bit wavelengths, then six one-byte values.
            wrapper.AsSingle(() => Time, v => Time = v);
            wrapper.AsUInt16(() => WavelengthA, v => WavelengthA = v);
            wrapper.AsUInt16(() => WavelengthB, v => WavelengthB = v);
            // The booleans and the CutFilter and Markout enums each take one byte through AsByte,
            // matching the one-byte spacing SetupPacket uses for its own AsByte fields.
            wrapper.AsByte(() => DIILamp, v => DIILamp = v);
            wrapper.AsByte(() => WLamp, v => WLamp = v);
            wrapper.AsByte(() => CutFilter, v => CutFilter = v);
            wrapper.AsByte(() => NegativePolarity, v => NegativePolarity = v);
            wrapper.AsByte(() => AutoZero, v => AutoZero = v);
            wrapper.AsByte(() => Markout, v => Markout = v);
            // Runs after all nine fields have gone through the wrapper, so it logs the WavelengthA
            // value the property holds at that point; every Serialize call logs once.
            EventsLogger.Info(this, "{0} WavelengthA = {1}", wrapper, WavelengthA);
        }


        /// <summary>Время события </summary>
        [ModeParameter]
        public float Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        /// <summary>Длина волны по А</summary>
        [ModeParameter]
        public ushort WavelengthA
        {
            get { return _wavelengthA; }
            set { SetProperty(ref _wavelengthA, value); }
        }

        /// <summary>Длина волны по В</summary>
        [ModeParameter]
        public ushort WavelengthB
        {
            get { return _wavelengthB; }
            set { SetProperty(ref _wavelengthB, value); }
        }

        /// <summary>true - включить лампу DII, false - выключить лампу DII</summary>
        [ModeParameter]
        public bool DIILamp
        {
            get { return _diiLamp; }
            set { SetProperty(ref _diiLamp, value); }
        }

        /// <summary>true - включить лампу W, false - выключить лампу W</summary>
        [ModeParameter]
        public bool WLamp
        {
            get { return _wLamp; }
            set { SetProperty(ref _wLamp, value); }
        }

        /// <summary>Фильтр ограничения балка</summary>
        [ModeParameter]
        public CutFilter CutFilter
        {
            get { return _cutFilter; }
            set { SetProperty(ref _cutFilter, value); }
        }

        /// <summary>Задание полярности сигнала</summary>
        [ModeParameter]
        public bool NegativePolarity
        {
            get { return _negativePolarity; }
            set { SetProperty(ref _negativePolarity, value); }
        }

        /// <summary>Задание автонуля</summary>
        [ModeParameter]
        public bool AutoZero
        {
            get { return _autoZero; }
            set { SetProperty(ref _autoZero, value); }
        }

        /// <summary>Метка события на экстравыходе </summary>
        [ModeParameter]
        public Markout Markout
        {
            get { return _markout; }
            set { SetProperty(ref _markout, value); }
        }

        /// <summary>
        /// Standalone packets use the default id; SetupPacket passes its own id plus ".InitEvent"
        /// so the nested instance can be told apart.
        /// </summary>
        public EventPacket(string id = "EventPacket")
        {
            _id = id;
        }
    }
}
