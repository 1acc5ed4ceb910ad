/*
 * Exposes the settings of single-pump compressibility compensation packets as properties of a
 * multi-pump packet, each one forwarding through a selector or setter lambda to the base class's
 * GetValue and SetValue. String constants give five of the property names as text, and a read-only
 * Id returns a fixed number rather than a packet value.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
	public class CompressibilityCompensationPacket : PacketBase<Pump.CompressibilityCompensationPacket>
	{
		/// <summary>
		/// Each string equals the name of a property below; SepsOffsetIIPropertyName holds the name
		/// of StepsOffsetII.
		/// </summary>
		public const string AccelCompensationPropertyName = "AccelCompensation";
		public const string StepsCompensationPropertyName = "StepsCompensation";
		public const string DecelCompensationPropertyName = "DecelCompensation";
		public const string StepsOffsetIPropertyName = "StepsOffsetI";
		public const string SepsOffsetIIPropertyName = "StepsOffsetII";

		[AssignedParameter]
		public byte ModeCompensation
		{
			get => GetValue(packet => packet.ModeCompensation);
			set => SetValue<byte>((p, v) => p.ModeCompensation = v, value);
		}
		[AssignedParameter]
		public double CoeffVelocity
		{
			get => GetValue(packet => packet.CoeffVelocity);
			set => SetValue<double>((p, v) => p.CoeffVelocity = v, value);
		}
		[AssignedParameter]
		public double AccelCompensation
		{
			get => GetValue(packet => packet.AccelCompensation);
			set => SetValue<double>((p, v) => p.AccelCompensation = v, value);
		}
		[AssignedParameter]
		public double StepsCompensation
		{
			get => GetValue(packet => packet.StepsCompensation);
			set => SetValue<double>((p, v) => p.StepsCompensation = v, value);
		}
		[AssignedParameter]
		public double DecelCompensation
		{
			get => GetValue(packet => packet.DecelCompensation);
			set => SetValue<double>((p, v) => p.DecelCompensation = v, value);
		}
		/// <summary>
		/// The two step offsets are int while the compensation amounts are double, so SetValue is
		/// called with int for them.
		/// </summary>
		[AssignedParameter]
		public int StepsOffsetI
		{
			get => GetValue(packet => packet.StepsOffsetI);
			set => SetValue<int>((p, v) => p.StepsOffsetI = v, value);
		}
		[AssignedParameter]
		public int StepsOffsetII
		{
			get => GetValue(packet => packet.StepsOffsetII);
			set => SetValue<int>((p, v) => p.StepsOffsetII = v, value);
		}
		[AssignedParameter]
		public byte SaveSettings
		{
			get => GetValue(packet => packet.SaveSettings);
			set => SetValue<byte>((p, v) => p.SaveSettings = v, value);
		}
		/// <summary>
		/// Id has no setter and no AssignedParameter attribute, and returns 13 on every read
		/// without touching the wrapped packets.
		/// </summary>
		public byte Id => 13;
		#region Constructors

		/// <summary>
		/// The source array goes to PacketBase unchanged.
		/// </summary>
		public CompressibilityCompensationPacket(Pump.CompressibilityCompensationPacket[] source) : base(source)
		{
		}

		#endregion
	}
}
