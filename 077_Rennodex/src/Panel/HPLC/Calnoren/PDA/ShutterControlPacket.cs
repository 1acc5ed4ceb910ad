/*
 * Opens or closes the shutters: true maps to command code 0x0B and false to 0x0C, neither with
 * parameters. Serialize writes the header and then zero bytes up to offset 824.
 */
using System;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Управление шторками
    /// </summary>
    public class ShutterControlPacket : HeaderPacket
    {
        /// <summary>
        /// Управление шторками
        /// </summary>
        /// <param name="isOn"></param>
        public ShutterControlPacket(bool isOn)
            : base(Convert.ToUInt32(isOn ? 0x0B : 0x0C), 0, nameof(ShutterControlPacket))
        {

        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // The padding starts right after the header.
            var padSize = 824 - wrapper.Position;

            //Заполнение пакета нулями
            wrapper.AsBytes(
                (int)padSize,
                () => new byte[padSize],
                v => { });
        }
    }
}
