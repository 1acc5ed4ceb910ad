/*
 * Carries the device identity, a one-byte device id followed by a two-byte serial. Serialize reads
 * or writes both fields through a Wrapper, in that order.
 */
namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    using global::Rennodex.Panel.Common.Helpers;
    using global::Rennodex.Panel.Common.ParamsModelPresenter;
    using global::Rennodex.Panel.HPLC.Rennodex.Helpers;
    using Wrapper = global::Rennodex.Panel.HPLC.Rennodex.Helpers.Wrapper;

    public class InfoPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 1;
        /// <summary>
        /// DeviceId starts at 0x82 and keeps that value until a read through Serialize replaces it.
        /// </summary>
        private byte _deviceId = 0x82;
        private ushort _serial;

        [MeasuredParameter(Alias = nameof(DeviceId))]
        public byte DeviceId { get => _deviceId; set => SetProperty(ref _deviceId, value); }

        [MeasuredParameter]
        public ushort Serial { get => _serial; set => SetProperty(ref _serial, value); }

        [IgnoreParameter]
        byte IPacket.Id => Id;

        /// <summary>
        /// Swapping these two calls would change the byte layout and misread both fields.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte
            (
                () => DeviceId,
                b => DeviceId = b
            );

            wrapper.AsUInt16
            (
                () => Serial,
                d => Serial = d
            );
        }
    }
}
