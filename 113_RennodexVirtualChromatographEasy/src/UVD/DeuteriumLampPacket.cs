/*
 * Lamp on/off packet whose body is a single byte, 1 for on and 0 for off. Unlike the data packets,
 * it never raises Updated.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class DeuteriumLampPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string IsOnPropertyName = "IsOn";

        public const byte ID = 0x49;

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            // Any nonzero byte reads as on, so 2 or 0xFF also set IsOn to true.
            wrapper.AsByte(() => IsOn ? 1 : 0, i => IsOn = i > 0);
        }

        #endregion

        #region IPacket<byte> Members

        public byte Id => ID;

        /// <summary>
        /// One body byte plus the usual four.
        /// </summary>
        public byte MaxLength => 5;

        public event EventHandler Updated;

        #endregion

        #region Properties & Indexers

        private bool _isOn;

        public bool IsOn
        {
            get { return _isOn; }

            set { SetProperty(ref _isOn, value, IsOnPropertyName); }
        }

        #endregion
    }
}
