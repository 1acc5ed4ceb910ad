/*
 * Holds one instrument's maintenance operations as an observable collection; the instrument
 * back-reference is hidden from property grids and left out of XML.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel3.Maintenance.Operations;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rennodex.Panel3.Maintenance
{
    public class InstrumentMaintenance : NotifyPropertyChanged
    {
        [Browsable(false)]
        [XmlIgnore]
        public IMaintenanceSupportInstrument? Instrument { get; set; }

        public ObservableCollection<MaintenanceOperation> Operations { get; set; } = new();
    }
}
