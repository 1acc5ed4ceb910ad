/*
 * Presents an array of per-pump calibration packets as one object. Each property reads its
 * same-named member of Pump.CommandCalibrationPacket through GetValue and writes it through
 * SetValue, both inherited from PacketBase. The getter lambda picks the member to read. The setter
 * lambda takes a packet and a value and assigns that member on the packet. The array passed to the
 * constructor is the only state, and it is held by the base class.
 */
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
	/// <summary>
	/// The generic argument makes Pump.CommandCalibrationPacket the element type that the inherited
	/// accessors hand to these lambdas.
	/// </summary>
	class CommandCalibrationPacket : PacketBase<Pump.CommandCalibrationPacket>
    {
        /// <summary>
        /// This is a ushort while the others are double; each lambda's value type follows the type
        /// of the member it touches.
        /// </summary>
        [ConfigParameter]
        public ushort PumpAccelToReadyFlow
        {
            get { return GetValue(packet => packet.PumpAccelToReadyFlow); }
            set { SetValue((p, v) => p.PumpAccelToReadyFlow = v, value); }
        }

        [ConfigParameter]
		public double CalibrationFlowA
        {
            get { return GetValue(packet => packet.CalibrationFlowA); }
            set { SetValue((p, v) => p.CalibrationFlowA = v, value); }
        }

        [ConfigParameter]
		public double CalibrationFlowB
        {
            get { return GetValue(packet => packet.CalibrationFlowB); }
            set { SetValue((p, v) => p.CalibrationFlowB = v, value); }
        }

        [ConfigParameter]
		public double VolumeHead_I
        {
            get { return GetValue(packet => packet.VolumeHead_I); }
            set { SetValue((p, v) => p.VolumeHead_I = v, value); }
        }

		[ConfigParameter]
		public double VolumeHead_II
		{
			get { return GetValue(packet => packet.VolumeHead_II); }
			set { SetValue((p, v) => p.VolumeHead_II = v, value); }
		}

		/// <summary>
		/// Pressure and voltage come in pairs per suffix (AO, AI, BO, BI), and each setter lambda
		/// assigns only its own member.
		/// </summary>
		[ConfigParameter]
		public double PressureAO
		{
			get { return GetValue(packet => packet.PressureAO); }
			set { SetValue((p, v) => p.PressureAO = v, value); }
		}

		[ConfigParameter]
		public double VoltageAO
		{
			get { return GetValue(packet => packet.VoltageAO); }
			set { SetValue((p, v) => p.VoltageAO = v, value); }
		}

		[ConfigParameter]
		public double PressureAI
		{
			get { return GetValue(packet => packet.PressureAI); }
			set { SetValue((p, v) => p.PressureAI = v, value); }
		}


		[ConfigParameter]
		public double VoltageAI
		{
			get { return GetValue(packet => packet.VoltageAI); }
			set { SetValue((p, v) => p.VoltageAI= v, value); }
		}

		[ConfigParameter]
		public double PressureBO
		{
			get { return GetValue(packet => packet.PressureBO); }
			set { SetValue((p, v) => p.PressureBO = v, value); }
		}

		[ConfigParameter]
		public double VoltageBO
		{
			get { return GetValue(packet => packet.VoltageBO); }
			set { SetValue((p, v) => p.VoltageBO = v, value); }
		}

		[ConfigParameter]
		public double PressureBI
		{
			get { return GetValue(packet => packet.PressureBI); }
			set { SetValue((p, v) => p.PressureBI = v, value); }
		}


		[ConfigParameter]
		public double VoltageBI
		{
			get { return GetValue(packet => packet.VoltageBI); }
			set { SetValue((p, v) => p.VoltageBI = v, value); }
		}

		/// <summary>
		/// Nothing in this class reads this byte or acts on it.
		/// </summary>
		[ConfigParameter]
		public byte SaveSettings
		{
			get { return GetValue(packet => packet.SaveSettings); }
			set { SetValue((p, v) => p.SaveSettings = v, value); }
		}

		/// <summary>
		/// Forwards the array unchanged to the base and adds no checks of its own.
		/// </summary>
		public CommandCalibrationPacket(Pump.CommandCalibrationPacket[] source) : base(source)
        {
        }
	}
}
