/*
 * Delegates for multi-start events and stage changes; the stage change sender is typed as
 * IInstrument.
 */
namespace Rennodex.Panel.Common
{
    public delegate void InstrumentMultiStartEventHandler(object instrument, InstrumentMultiStartEventArgs e);
    public delegate void StageChangedEventHandler(IInstrument sender, StageChangedEventArgs e);
}
