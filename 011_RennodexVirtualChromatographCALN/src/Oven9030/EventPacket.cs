/*
 * Models one event step of a temperature program: time, temperature, curve, two valve states and a
 * mark-out output. The packet has code 0x906403 and also appears nested inside SetupPacket.
 * Serialize writes the fields one after another without Seek, so they start at whatever Position
 * the wrapper already has. Serialize is public, and every call logs the temperature, including the
 * call made to measure MaxLength.
 */
using System;
using System.Runtime.CompilerServices;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    [Serializable]
    internal class EventPacket : NotifyPropertyChanged, IPacket
    {
        #region MaxLength
        /// <summary>
        /// Measuring the length runs Serialize on a default instance, so first access also writes a
        /// log entry.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new EventPacket().Length());
        #endregion

        #region Code

        uint IPacket.Code => 0x906403;

        long IPacket.MaxLength => MaxLength.Value;
        #endregion

        #region Id

        private readonly string _id;

        string IComposite.Id => _id;
        #endregion

        #region IComposite Members

        /// <summary>
        /// Inside SetupPacket this starts at Position 8. If these fields carry Position past 20,
        /// SetupPacket's following Seek(20) throws ArgumentOutOfRangeException.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => Time, v => Time = v);
            wrapper.AsSingle(() => Temperature, v => Temperature = v);
            wrapper.AsByte(() => Curve, v => Curve = v);
            wrapper.AsByte(() => ValveI, v => ValveI = v);
            wrapper.AsByte(() => ValveII, v => ValveII = v);
            wrapper.AsByte(() => MarkOut, v => MarkOut = v);
            // Logs the wrapper's string form and the current temperature on every serialization.
            EventsLogger.Info(this, "{0} Temperature = {1}", wrapper, Temperature);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// SetupPacket passes its own id followed by ".InitEvent".
        /// </summary>
        public EventPacket(string id = "EventPacket")
        {
            _id = id;
        }
        #endregion

        #region Time property

        private float _time;

        [ModeParameter]
        public float Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }
        #endregion

        #region Temperature property

        private float _temperature;
        [ModeParameter]
        public float Temperature
        {
            get { return _temperature; }
            set { SetProperty(ref _temperature, value); }
        }
        #endregion

        #region Curve property

        private byte _curve;
        [ModeParameter]
        public byte Curve
        {
            get { return _curve; }
            set { SetProperty(ref _curve, value); }
        }
        #endregion

        #region ValveI property

        private byte _valve1;
        [ModeParameter]
        public byte ValveI
        {
            get { return _valve1; }
            set { SetProperty(ref _valve1, value); }
        }
        #endregion

        #region ValveII property

        private byte _valve2;
        [ModeParameter]
        public byte ValveII
        {
            get { return _valve2; }
            set { SetProperty(ref _valve2, value); }
        }
        #endregion

        #region MarkOut property

        /// <summary>
        /// The enum shares its name with the property and is carried through the byte accessor.
        /// </summary>
        private MarkOut _markOut;
        [ModeParameter]
        public MarkOut MarkOut
        {
            get { return _markOut; }
            set { SetProperty(ref _markOut, value); }
        }
        #endregion
    }
}
