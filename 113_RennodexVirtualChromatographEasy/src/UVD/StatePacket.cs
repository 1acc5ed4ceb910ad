/*
 * Status reply made of two 32-bit light energy values, a lamp state byte and two 16-bit lamp time
 * counters, thirteen body bytes in all. Serialize reads or writes them in that order and, after a
 * read, raises Updated once every field is set.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class StatePacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string LightEnergyPropertyName = "LightEnergy";

        public static string LightEnergyEthalonePropertyName = "LightEnergyEthalone";

        public static string DeuteriumLampPropertyName = "DeuteriumLamp";

        public static string DeuteriumLampUsageTimePropertyName = "DeuteriumLampUsageTime";

        public static string DeuteriumLampTurnOnTimePropertyName = "DeuteriumLampTurnOnTime";

        public const byte ID = 0x5B;

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            // The energies arrive as unsigned 32-bit values but are kept as double, which holds
            // every value up to 4294967295 exactly.
            wrapper.AsUInt32(() => LightEnergy, u => LightEnergy = u);
            wrapper.AsUInt32(() => LightEnergyEthalone, u => LightEnergyEthalone = u);
            wrapper.AsByte(() => DeuteriumLamp, b => DeuteriumLamp = b);
            // Both lamp times are 16-bit, so they range from 0 to 65535.
            wrapper.AsUInt16(() => DeuteriumLampUsageTime, u => DeuteriumLampUsageTime = u);
            wrapper.AsUInt16(() => DeuteriumLampTurnOnTime, u => DeuteriumLampTurnOnTime = u);

            // Updated follows the last field, so handlers never see a partly updated state.
            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IPacket<byte> Members

        public byte Id => ID;

        /// <summary>
        /// Left for the caller to set; nothing here computes it.
        /// </summary>
        public byte MaxLength { get; set; }

        public event EventHandler Updated;

        #endregion

        #region Properties & Indexers

        private double _lightEnergy;

        public double LightEnergy
        {
            get { return _lightEnergy; }

            set { SetProperty(ref _lightEnergy, value, LightEnergyPropertyName); }
        }

        private double _lightEnergyEthalone;

        public double LightEnergyEthalone
        {
            get { return _lightEnergyEthalone; }

            set { SetProperty(ref _lightEnergyEthalone, value, LightEnergyEthalonePropertyName); }
        }

        private byte _deuteriumLamp;

        /// <summary>
        /// This is the raw lamp state byte as received; no mapping to on or off is applied here.
        /// </summary>
        public byte DeuteriumLamp
        {
            get { return _deuteriumLamp; }

            set { SetProperty(ref _deuteriumLamp, value, DeuteriumLampPropertyName); }
        }

        private ushort _deuteriumLampUsageTime;

        public ushort DeuteriumLampUsageTime
        {
            get { return _deuteriumLampUsageTime; }

            set { SetProperty(ref _deuteriumLampUsageTime, value, DeuteriumLampUsageTimePropertyName); }
        }

        private ushort _deuteriumLampTurnOnTime;

        public ushort DeuteriumLampTurnOnTime
        {
            get { return _deuteriumLampTurnOnTime; }

            set { SetProperty(ref _deuteriumLampTurnOnTime, value, DeuteriumLampTurnOnTimePropertyName); }
        }

        #endregion
    }
}
