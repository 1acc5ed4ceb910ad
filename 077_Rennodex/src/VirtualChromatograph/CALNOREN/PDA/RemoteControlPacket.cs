/*
 * Describes the PDA remote I/O frame, code 0x3F, carrying six int values: mark, start and ready
 * inputs followed by mark, start and ready outputs. The constructor stores them, and Serialize
 * moves them in that order after the header and then zero-pads to FrameSize.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class RemoteControlPacket : HeaderPacket
    {
        private int _markInput;
        private int _startInput;
        private int _readyInput;
        private int _markOutput;
        private int _startOutput;
        private int _readyOutput;

        /// <summary>
        /// Values are stored as given with no range check; dataSize 6 matches the six fields.
        /// </summary>
        public RemoteControlPacket(int markInput, int startInput, int readyInput,
                                   int markOutput, int startOutput, int readyOutput) :
            base(code: 0x3F, dataSize: 6,
                id: nameof(RemoteControlPacket))
        {
            _markInput = markInput;
            _startInput = startInput;
            _readyInput = readyInput;
            _markOutput = markOutput;
            _startOutput = startOutput;
            _readyOutput = readyOutput;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // A read overwrites the fields in this same order, so swapping two calls would swap
            // those settings on the wire.
            wrapper.AsSingle(() => _markInput, v => _markInput = v);
            wrapper.AsSingle(() => _startInput, v => _startInput = v);
            wrapper.AsSingle(() => _readyInput, v => _readyInput = v);
            wrapper.AsSingle(() => _markOutput, v => _markOutput = v);
            wrapper.AsSingle(() => _startOutput, v => _startOutput = v);
            wrapper.AsSingle(() => _readyOutput, v => _readyOutput = v);

            var padSize = (int) (FrameSize - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
