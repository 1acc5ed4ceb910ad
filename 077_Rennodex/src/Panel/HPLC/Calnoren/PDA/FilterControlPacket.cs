/*
 * Switches the filter: true maps to command code 0x0D and false to 0x0E, both with no parameters.
 * Serialize writes just the header followed by zero bytes up to offset 824.
 */
using System;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Управление фильтром
    /// </summary>
    public class FilterControlPacket : HeaderPacket
    {
        /// <summary>
        /// Управление фильтром
        /// </summary>
        /// <param name="isOn"></param>
        public FilterControlPacket(bool isOn)
            : base(Convert.ToUInt32(isOn ? 0x0D : 0x0E), 0, nameof(FilterControlPacket))
        {

        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // There is no body, so the padding starts right after the header.
            var padSize = 824 - wrapper.Position;

            //Заполнение пакета нулями
            wrapper.AsBytes(
                (int)padSize,
                () => new byte[padSize],
                v => { });
        }
    }
}
