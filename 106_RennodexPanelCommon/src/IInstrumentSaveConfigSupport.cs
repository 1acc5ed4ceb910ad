/*
 * Writes the current configuration to the instrument.
 */
namespace Rennodex.Panel.Common
{
    public interface IInstrumentSaveConfigSupport
    {
        void SaveConfigToInstrument();
    }
}
