/*
 * Describes the PDA mark-out frame, code 0x4F, whose single payload value is the On, Off or Pulse
 * command sent as a float holding its ordinal. MarkOutC and MarkOutM are two views of the same
 * field, both published under the MarkOut alias.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class MarkOutPacket : HeaderPacket
    {
        public enum Command
        {
            On,
            Off,
            Pulse
        }

        private Command _cmd;

        public MarkOutPacket(Command cmd) :
            base(code: 0x4F, dataSize: 1, id: nameof(MarkOutPacket))
        {
            _cmd = cmd;
        }

        [MeasuredParameter(Alias = "MarkOut")]
        public Command MarkOutC
        {
            get { return _cmd; }
            set { SetProperty(ref _cmd, value); }
        }

        [MeasuredParameter(Alias = "MarkOut")]
        public Command MarkOutM
        {
            get { return _cmd; }
            set { SetProperty(ref _cmd, value); }
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            var cmd = (byte)((IPacket)this).Code;
            // Any other code returns after the header, with no payload and no padding.
            if (0x4F != cmd) return;
            // Pulse goes out as 2.0; a read value is rounded by Convert.ToInt32 and cast back to
            // Command with no range check.
            wrapper.AsSingle<float>(() => (int) MarkOutM, v => MarkOutM = (Command) Convert.ToInt32(v));
            MarkOutC = MarkOutM;
            if (wrapper is WriterWrapper)
            {
                var padSize = (int) (FrameSize - wrapper.Position);
                wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
            }
        }
    }
}
