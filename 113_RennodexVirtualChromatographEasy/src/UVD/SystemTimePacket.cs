/*
 * Write-only packet carrying the local clock: two fixed leading bytes, then year, month, day,
 * hour, minute and second as single bytes.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class SystemTimePacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        private const byte ID = 0x04;

        public void Serialize(Wrapper wrapper)
        {
            // Read once, so all six fields come from the same instant.
            var date = DateTime.Now;

            wrapper.AsByte(() => 0x52, i => { });
            wrapper.AsByte(() => 0x18, i => { });
            // The year is sent as an offset from 2000, and only offsets from 0 to 255 fit in the
            // byte.
            wrapper.AsByte(() => date.Year - 2000, i => { });
            wrapper.AsByte(() => date.Month, i => { });
            wrapper.AsByte(() => date.Day, i => { });
            wrapper.AsByte(() => date.Hour, i => { });
            wrapper.AsByte(() => date.Minute, i => { });
            wrapper.AsByte(() => date.Second, i => { });
        }

        public byte Id => ID;

        public byte MaxLength => 12;

        public event EventHandler Updated;
    }
}
