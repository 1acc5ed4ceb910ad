/*
 * Sends the external signal configuration under code 0x3F. Six integers, first the mark, start and
 * ready inputs and then the mark, start and ready outputs, are kept from the constructor. They are
 * written in that order after the header, followed by zero bytes up to offset 824.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Конфигурация внешней сигнализации и включения
    /// </summary>
    public class RemoteControlPacket : HeaderPacket
    {
        /// <summary>
        /// Inputs and outputs follow the same mark, start, ready order as the constructor arguments
        /// and the wire layout.
        /// </summary>
        int _markInput;
        int _startInput;
        int _readyInput;

        int _markOutput;
        int _startOutput;
        int _readyOutput;

        /// <summary>
        /// Конфигурация внешней сигнализации и включения
        /// </summary>
        public RemoteControlPacket(
            int markInput, int startInput, int readyInput,
            int markOutput, int startOutput, int readyOutput)
            : base(0x3F, requestParamsCount: 6, nameof(RemoteControlPacket))
        {
            _markInput = markInput;
            _startInput = startInput;
            _readyInput = readyInput;

            _markOutput = markOutput;
            _startOutput = startOutput;
            _readyOutput = readyOutput;
        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // The six AsSingle calls match requestParamsCount 6, and reordering them changes the
            // wire layout.
            wrapper.AsSingle(() => _markInput, v => _markInput = v);
            wrapper.AsSingle(() => _startInput, v => _startInput = v);
            wrapper.AsSingle(() => _readyInput, v => _readyInput = v);

            wrapper.AsSingle(() => _markOutput, v => _markOutput = v);
            wrapper.AsSingle(() => _startOutput, v => _startOutput = v);
            wrapper.AsSingle(() => _readyOutput, v => _readyOutput = v);

            // For example, with the wrapper at 60, 764 zero bytes follow.
            var padSize = 824 - wrapper.Position;

            //Заполнение пакета нулями
            wrapper.AsBytes(
                (int)padSize,
                () => new byte[padSize],
                v => { });
        }
    }
}
