/*
 * Sends a MARK OUT command under code 0x4F as one float parameter holding the enum's ordinal, and
 * on reading turns that float back into a Command. Both public properties read and write the same
 * _cmd field, so whatever Serialize reads shows up through each of them. Zero padding up to offset
 * 824 is added only when writing.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.HPLC.Calnoren.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    public class MarkOutPacket : HeaderPacket
    {
        /// <summary>
        /// The ordinals matter: On is 0, Off is 1 and Pulse is 2 on the wire.
        /// </summary>
        public enum Command
        {
            /// <summary>
            /// Включить
            /// </summary>
            On,

            /// <summary>
            /// Выключить
            /// </summary>
            Off,

            /// <summary>
            /// Импульс
            /// </summary>
            Pulse
        }

        private Command _cmd;

        public MarkOutPacket(Command cmd)
            : base(0x4F, requestParamsCount: 1, nameof(MarkOutPacket))
        {
            _cmd = cmd;
        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);
            if (0x4F != (byte)((IPacket) this).Code)
                return;
            // For example, Pulse is written as 2.0; on reading, Convert.ToInt32 rounds the float
            // to the nearest integer before the cast back to Command.
            wrapper.AsSingle<float>(() => (int)MarkOutM, v => MarkOutM = (Command)Convert.ToInt32(v));
            MarkOutC = MarkOutM;

            // Padding is written only when writing, so a read stops right after the single
            // parameter.
            if (wrapper is Helpers.WriterWrapper)
            {
                var padSize = 824 - wrapper.Position;

                //Заполнение пакета нулями
                wrapper.AsBytes(
                    (int) padSize,
                    () => new byte[padSize],
                    v => { });
            }
        }

        /// <summary>
        /// Управление сигналом MARK OUT
        /// </summary>
        [ParamsModelPresenter.MeasuredParameter(Alias = "MarkOut")]
        public Command MarkOutC
        {
            get => _cmd;
            set => SetProperty(ref _cmd, value);
        }

        [ParamsModelPresenter.MeasuredParameter(Alias = "MarkOut")]
        public Command MarkOutM
        {
            get => _cmd;
            set => SetProperty(ref _cmd, value);
        }
    }
}
