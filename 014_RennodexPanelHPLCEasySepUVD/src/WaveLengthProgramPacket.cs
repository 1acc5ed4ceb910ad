/*
 * Timed wavelength program: a count byte followed by five bytes per step, holding time, wavelength
 * and the ZeroAfter byte.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

using System.Collections.Generic;
using Common.Helpers;
using Common.ParamsModelPresenter;

internal class WaveLengthProgramPacket : NotifyPropertyChanged, IPacket<byte>
{
    internal const byte ID = 0x45;

    private readonly List<WaveLengthProgram> _program = [];

    public void Serialize(Wrapper wrapper)
    {
        var count = (byte)_program.Count;

        wrapper.AsByte(() => count, b => count = b);

        // On reading, the list is grown or trimmed to the received count, keeping existing step
        // objects so each is overwritten in place.
        if (wrapper is ReaderWrapper)
        {
            while (_program.Count < count)
            {
                _program.Add(new WaveLengthProgram());
            }

            while (_program.Count > count)
            {
                _program.RemoveAt(_program.Count - 1);
            }
        }

        foreach (var waveLengthProgram in _program)
        {
            waveLengthProgram.Serialize(wrapper);
        }
    }

    public byte Id => ID;
    /// <summary>
    /// Five bytes per step, one count byte, plus 4; three steps give 20.
    /// </summary>
    public byte MaxLength => (byte)(_program.Count * 5 + 1 + 4);

    public event EventHandler? Updated;

    public List<WaveLengthProgram> Program => _program;

    internal class WaveLengthProgram
    {
        public double Time { get; set; }
        public ushort WaveLength { get; set; }

        public byte ZeroAfter { get; set; }

        public void Serialize(Wrapper wrapper)
        {
            // Time travels as tenths in 16 bits: 12.3 goes out as 123, and 123 reads back as 12.3.
            wrapper.AsUInt16(() => Time * 10, d => Time = d / 10.0);
            wrapper.AsUInt16(() => WaveLength, x => WaveLength = x);
            wrapper.AsByte(() => ZeroAfter, b => ZeroAfter = b);
        }
    }
}
