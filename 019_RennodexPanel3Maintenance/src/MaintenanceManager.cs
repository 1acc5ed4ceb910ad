/*
 * Gathers the maintenance records of the given instruments once, at construction, keeping them in
 * input order.
 */
using Rennodex.Panel.Common.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel3.Maintenance
{
    public class MaintenanceManager : NotifyPropertyChanged
    {
        public InstrumentMaintenance[] Maintenances { get; }

        public MaintenanceManager(IEnumerable<IMaintenanceSupportInstrument> instruments) 
        {
            // ToArray reads the sequence immediately, so later changes to the source are not seen.
            Maintenances = instruments.Select(i => i.GetInstrumentMaintenance()).ToArray();
        }
    }
}
