/*
 * Observable collection of peripheral units.
 */
using System.Collections.ObjectModel;

namespace Rennodex.Panel.Common
{
    public interface IPeripherySupportS
    {
        ObservableCollection<IPeripheralUnit> PeripheryUnits { get; }
    }
}
