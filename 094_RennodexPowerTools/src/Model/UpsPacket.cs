/*
 * Packet with id 1 that reports UPS state: battery present, mains power on and charge percentage,
 * serialized as one byte each in that order. PowerMonitorClient copies each received instance into
 * a new UPS object.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
	public class UpsPacket : NotifyPropertyChanged, IPacket<byte>
	{
		/// <summary>
		/// The three packets registered together in PowerMonitorClient use ids 1, 2 and 3.
		/// </summary>
		public byte Id { get; } = 1;

		public const string IsBatteryPresentPropertyName = "IsBatteryPresent";
		private bool _isBatteryPresent;
		public const string IsPowerOnPropertyName = "IsPowerOn";
		private bool _isPowerOn;
		public const string PercentagePropertyName = "Percentage";
		private int _percentage;

		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => IsBatteryPresent, b => IsBatteryPresent = b);
			wrapper.AsByte(() => IsPowerOn, b => IsPowerOn = b);
			wrapper.AsByte(() => Percentage, i => Percentage = i);
		}

		public byte MaxLength => this.Length();
		
		public event EventHandler Updated;

		public bool IsBatteryPresent
		{
			get => _isBatteryPresent;
			set => SetProperty(ref _isBatteryPresent, value, IsBatteryPresentPropertyName);
		}

		public bool IsPowerOn
		{
			get => _isPowerOn;
			set => SetProperty(ref _isPowerOn, value, IsPowerOnPropertyName);
		}

		public int Percentage
		{
			get => _percentage;
			set => SetProperty(ref _percentage, value, PercentagePropertyName);
		}
	}
}
