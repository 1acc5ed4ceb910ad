/*
 * Defines packet Id 1, which carries UPS state: battery present, power on and charge percentage.
 * Serialize handles the fields in that order, each through AsByte, even though two are bool and
 * one is an int in memory.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
    public class UpsPacket : NotifyPropertyChanged, IPacket<byte>
    {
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
            // Percentage is an int property but goes through the same one-byte AsByte path as the
            // flags.
            wrapper.AsByte(() => Percentage, i => Percentage = i);
        }

        public byte MaxLength => this.Length();
        public event System.EventHandler Updated;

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
