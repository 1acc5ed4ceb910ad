/*
 * Multi-start instrument that raises events when runs and sequences start.
 */
namespace Rennodex.Panel.Common
{
    public interface IMultipleStartSource : IMultipleStartInstrument
    {
        event InstrumentMultiStartEventHandler Started;
        event InstrumentMultiStartEventHandler SequenceStarted;
    }
}
