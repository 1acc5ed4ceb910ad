/*
 * Describes one loader step for the sequence player: a vial number, a load or unload command and a
 * sampler number (default 1), all fixed at construction; only CurrentPosition stays settable.
 */
using Rennodex.Periphery.SequencePlayer;

namespace Rennodex.Periphery.ASLoader
{
    public class ASLProgramElement : SeqObject
    {
        public ASLProgramElement(int vial,  ASLoaderCommand command, int samplerNumber = 1)
        {
            VialNumber = vial;
            Command = command;
            SamplerNumber = samplerNumber;
        }

        public int VialNumber { get; private set; }
        public ASLoaderCommand Command { get; private set; }
        public int CurrentPosition { get; set; }

        public int SamplerNumber { get; private set; }
    }
}
