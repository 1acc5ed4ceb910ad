/*
 * Queries or sets the fault state. The parameterless constructor sends code 0x58 with no
 * parameters, while the bool constructor sends code 0x50 with one parameter. Serialize writes the
 * flag only under 0x50 and then zero-pads up to offset 824.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Запрос и установка состояния ошибки в ЖКИ
    /// </summary>
    public class FaultControlPacket : HeaderPacket
    {
        private bool _isFaultOn;

        public FaultControlPacket()
            : base(0x58, 0, nameof(FaultControlPacket))
        {
            _isFaultOn = false;
        }

        public FaultControlPacket(bool isFaultOn)
            : base(0x50, 1, nameof(FaultControlPacket))
        {
            _isFaultOn = isFaultOn;
        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // Under 0x58 only the header and padding are written; under 0x50 the bool goes through
            // AsSingle as the single parameter.
            if (0x50 == ((IPacket)this).Code)
                wrapper.AsSingle(() => _isFaultOn, v => _isFaultOn = v);

            var padSize = 824 - wrapper.Position;

            //Заполнение пакета нулями
            wrapper.AsBytes(
                (int)padSize,
                () => new byte[padSize],
                v => { });
        }
    }
}
