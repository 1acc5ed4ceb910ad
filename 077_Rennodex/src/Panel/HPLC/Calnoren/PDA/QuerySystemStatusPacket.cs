/*
 * Requests the system status with command code 38 (0x26) and no parameters. Serialize writes only
 * the header and then zero bytes up to offset 824.
 */
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Запрос состояния системы
    /// </summary>
    public class QuerySystemStatusPacket : HeaderPacket
    {
        public QuerySystemStatusPacket():base(38, 0, "QuerySystemStatusPacket")
        {
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // The padding fills everything after the header.
            var padSize = 824 - wrapper.Position;

            //Заполнение пакета нулями
            wrapper.AsBytes(
                (int)padSize,
                () => new byte[padSize],
                v => { });
        }
    }
}
