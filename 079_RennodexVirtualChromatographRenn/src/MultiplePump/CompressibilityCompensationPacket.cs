/*
 * Presents an array of per-pump compressibility-compensation packets as one object, in the same
 * way as the calibration wrapper. Each property reads and writes its same-named member of
 * Pump.CompressibilityCompensationPacket through PacketBase's GetValue and SetValue lambdas.
 * String constants give the names of several properties, and Id returns a fixed number instead of
 * reading any packet.
 */
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class CompressibilityCompensationPacket : PacketBase<Pump.CompressibilityCompensationPacket>
    {
		/// <summary>
		/// Each of these strings matches the name of a property declared below, so callers can
		/// refer to those properties by text.
		/// </summary>
		public const string AccelCompensationPropertyName = "AccelCompensation";
		public const string StepsCompensationPropertyName = "StepsCompensation";
		public const string DecelCompensationPropertyName = "DecelCompensation";
		public const string StepsOffsetIPropertyName = "StepsOffsetI";
		/// <summary>
		/// The constant is spelled SepsOffsetIIPropertyName, but its value is the property name
		/// StepsOffsetII.
		/// </summary>
		public const string SepsOffsetIIPropertyName = "StepsOffsetII";
        [ConfigParameter]
        public byte ModeCompensation
        {
            get { return GetValue(packet => packet.ModeCompensation); }
            set { SetValue((p, v) => p.ModeCompensation = v, value); }
        }

        [ConfigParameter]
        public double CoeffVelocity
        {
            get { return GetValue(packet => packet.CoeffVelocity); }
            set { SetValue((p, v) => p.CoeffVelocity = v, value); }
        }

        [ConfigParameter]
        public double AccelCompensation
        {
            get { return GetValue(packet => packet.AccelCompensation); }
            set { SetValue((p, v) => p.AccelCompensation = v, value); }
        }

		[ConfigParameter]
		public double StepsCompensation
		{
			get { return GetValue(packet => packet.StepsCompensation); }
			set { SetValue((p, v) => p.StepsCompensation = v, value); }
		}

		[ConfigParameter]
		public double DecelCompensation
		{
			get { return GetValue(packet => packet.DecelCompensation); }
			set { SetValue((p, v) => p.DecelCompensation = v, value); }
		}

		/// <summary>
		/// The step offsets are signed ints, unlike the byte and double members.
		/// </summary>
		[ConfigParameter]
		public int StepsOffsetI
		{
			get { return GetValue(packet => packet.StepsOffsetI); }
			set { SetValue((p, v) => p.StepsOffsetI = v, value); }
		}

		[ConfigParameter]
		public int StepsOffsetII
		{
			get { return GetValue(packet => packet.StepsOffsetII); }
			set { SetValue((p, v) => p.StepsOffsetII = v, value); }
		}

		[ConfigParameter]
		public byte SaveSettings
		{
			get { return GetValue(packet => packet.SaveSettings); }
			set { SetValue((p, v) => p.SaveSettings = v, value); }
		}

        /// <summary>
        /// Id has no setter and no ConfigParameter attribute, and it returns 13 whatever packets
        /// are held.
        /// </summary>
        public byte Id
        {
            get
            {
                return 13;
            }
        }

        /// <summary>
        /// Passes the source array straight to the base with no checks.
        /// </summary>
        public CompressibilityCompensationPacket(Pump.CompressibilityCompensationPacket[] source) : base(source)
        {
        }
    }
}
