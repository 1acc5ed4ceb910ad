/*
 * Implemented by instruments that can supply their maintenance record.
 */
namespace Rennodex.Panel3.Maintenance
{
    public interface IMaintenanceSupportInstrument
    {
        InstrumentMaintenance GetInstrumentMaintenance();
    }
}
