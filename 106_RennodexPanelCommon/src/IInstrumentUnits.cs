/*
 * Current unit names and indexes for pressure, vacuum and temperature, with change notification.
 */
using System.ComponentModel;

namespace Rennodex.Panel.Common
{
    public interface IInstrumentUnits : INotifyPropertyChanged
    {
        string Pressure { get; }
        string Vacuum { get; }
        int VacuumIndex { get; }
        int PressureIndex { get; }

        string Temperature { get; }
        int TemperatureIndex { get; }
    }
}
