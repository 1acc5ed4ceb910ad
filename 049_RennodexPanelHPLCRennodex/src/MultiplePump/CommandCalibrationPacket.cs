/*
 * Exposes the calibration settings of single-pump calibration packets as properties of a
 * multi-pump packet built from an array of them. Each property hands a lambda naming one member of
 * Pump.CommandCalibrationPacket to the base class's GetValue or SetValue, so reading and writing
 * across the source packets is done in PacketBase, not here.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
	/// <summary>
	/// The generic argument fixes the packet type that every selector and setter lambda in this
	/// class receives.
	/// </summary>
	public class CommandCalibrationPacket : PacketBase<Pump.CommandCalibrationPacket>
	{
		[AssignedParameter]
		public ushort PumpAccelToReadyFlow
		{
			get => GetValue(packet => packet.PumpAccelToReadyFlow);
			// SetValue gets a setter delegate plus the new value; the explicit type argument
			// matches the property type, ushort here and double for the flow, volume, pressure and
			// voltage properties.
			set => SetValue<ushort>((p, v) => p.PumpAccelToReadyFlow = v, value);
		}
		[AssignedParameter]
		public double CalibrationFlowA
		{
			get => GetValue(packet => packet.CalibrationFlowA);
			set => SetValue<double>((p, v) => p.CalibrationFlowA = v, value);
		}
		[AssignedParameter]
		public double CalibrationFlowB
		{
			get => GetValue(packet => packet.CalibrationFlowB);
			set => SetValue<double>((p, v) => p.CalibrationFlowB = v, value);
		}

		[AssignedParameter]
		public double VolumeHead_I
		{
			get => GetValue(packet => packet.VolumeHead_I);
			set => SetValue<double>((p, v) => p.VolumeHead_I = v, value);
		}
		[AssignedParameter]
		public double VolumeHead_II
		{
			get => GetValue(packet => packet.VolumeHead_II);
			set => SetValue<double>((p, v) => p.VolumeHead_II = v, value);
		}
		[AssignedParameter]
		public double PressureAO
		{
			get => GetValue(packet => packet.PressureAO);
			set => SetValue<double>((p, v) => p.PressureAO = v, value);
		}
		[AssignedParameter]
		public double VoltageAO
		{
			get => GetValue(packet => packet.VoltageAO);
			set => SetValue<double>((p, v) => p.VoltageAO = v, value);
		}
		[AssignedParameter]
		public double PressureAI
		{
			get => GetValue(packet => packet.PressureAI);
			set => SetValue<double>((p, v) => p.PressureAI = v, value);
		}
		[AssignedParameter]
		public double VoltageAI
		{
			get => GetValue(packet => packet.VoltageAI);
			set => SetValue<double>((p, v) => p.VoltageAI = v, value);
		}

		[AssignedParameter]
		public double PressureBO
		{
			get => GetValue(packet => packet.PressureBO);
			set => SetValue<double>((p, v) => p.PressureBO = v, value);
		}
		[AssignedParameter]
		public double VoltageBO
		{
			get => GetValue(packet => packet.VoltageBO);
			set => SetValue<double>((p, v) => p.VoltageBO = v, value);
		}
		[AssignedParameter]
		public double PressureBI
		{
			get => GetValue(packet => packet.PressureBI);
			set => SetValue<double>((p, v) => p.PressureBI = v, value);
		}
		[AssignedParameter]
		public double VoltageBI
		{
			get => GetValue(packet => packet.VoltageBI);
			set => SetValue<double>((p, v) => p.VoltageBI = v, value);
		}

		/// <summary>
		/// SaveSettings is a byte, not a bool, and is forwarded unchanged like the other values.
		/// </summary>
		[AssignedParameter]
		public byte SaveSettings
		{
			get => GetValue(packet => packet.SaveSettings);
			set => SetValue<byte>((p, v) => p.SaveSettings = v, value);
		}
		#region Constructors

		/// <summary>
		/// The array goes to PacketBase as is; no checks are made here.
		/// </summary>
		public CommandCalibrationPacket(Pump.CommandCalibrationPacket[] source) : base(source)
		{
		}

		#endregion
	}
}
