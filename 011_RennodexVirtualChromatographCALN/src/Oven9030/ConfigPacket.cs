/*
 * Models the configuration packet with code 0x906401, which carries the temperature limits and a
 * leak-check flag. Serialize lists the fields in order with no Seek calls, so each field follows
 * the previous one directly. MaxLength is worked out once by serializing a default instance. The
 * properties raise change notifications through SetProperty.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal class ConfigPacket : NotifyPropertyChanged, IPacket

    {
        #region MaxLength
        /// <summary>
        /// Lazy runs the measurement once per type, on first access. The layout does not depend on
        /// field values, so a default instance gives the length.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new ConfigPacket().Length());
        #endregion

        #region Code

        /// <summary>
        /// The sibling packet types use the codes 0x906402 to 0x906406.
        /// </summary>
        uint IPacket.Code => 0x906401;

        long IPacket.MaxLength => MaxLength.Value;
        #endregion

        #region Id

        private readonly string _id;
        /// <summary>
        /// Set once by the constructor; the default is the type name.
        /// </summary>
        string IComposite.Id => _id;
        #endregion

        #region IComposite Members

        /// <summary>
        /// The wire layout is the call order, so reordering these lines changes the byte layout.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => MaxTemperature, v => MaxTemperature = v);
            wrapper.AsSingle(() => MinTemperature, v => MinTemperature = v);
            // The bool goes through the one-byte accessor as an IConvertible.
            wrapper.AsByte(() => LeakCheck, v => LeakCheck = v);
        }
        #endregion
        #region MaxTemperature property

        private float _maxTemperature;
        [ConfigParameter]
        public float MaxTemperature
        {
            get { return _maxTemperature; }
            set { SetProperty(ref _maxTemperature, value); }
        }
        #endregion

        #region MinTemperature property

        private float _minTemperature;
        [ConfigParameter]
        public float MinTemperature
        {
            get { return _minTemperature; }
            set { SetProperty(ref _minTemperature, value); }
        }
        #endregion
       
        #region LeakCheck property

        private bool _leakCheck;
        [ConfigParameter]
        public bool LeakCheck
        {
            get { return _leakCheck; }
            set { SetProperty(ref _leakCheck, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The id has no effect on the bytes; it only names the instance.
        /// </summary>
        public ConfigPacket(string id = "ConfigPacket")
        {
            _id = id;
        }
        #endregion
    }
}
