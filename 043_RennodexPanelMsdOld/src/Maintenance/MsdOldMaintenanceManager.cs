using System;
using System.Collections.ObjectModel;
using Rennodex.Panel.Common;
using Rennodex.Panel3.Maintenance.Operations;

namespace Rennodex.Panel.MsdOld.Maintenance
{
    /// <summary>
    /// Содержит регл работы прибора, рассчитанные на основании счетчиков
    /// Делает привязку объект MSD к регл работам
    /// </summary>
    internal class MsdOldMaintenanceManager : IDisposable
    {
        private readonly Instrument                                                 _instrument;
        private readonly ObservableCollection<MaintenanceOperation> _operations = new ObservableCollection<MaintenanceOperation>();

        public MsdOldMaintenanceManager (Instrument instrument)
        {
            _instrument = instrument;
            _instrument.ConnectedStateChanged += InstrumentConnectedStateChanged;
        }

        /// <summary>
        /// Operations are rebuilt only on connect. On disconnect the existing list stays as it is.
        /// </summary>
        private void InstrumentConnectedStateChanged (object sender, EventArgs e)
        {
            if (_instrument.IsConnected)
            {
                // Clear before refilling, so that repeated connects do not duplicate the
                // operations.
                _operations.Clear();
                foreach (var c in _instrument.Processor.Counters.Counters)
                {
                    var i = new MsdMaintenanceOperation();
                    // The operation is added to the observable collection before CounterId and
                    // Counter are set, so observers of the collection can see it with those fields
                    // not yet set.
                    _operations.Add (i);
                    i.CounterId = c.Id;
                    i.Counter = c;
                }
            }
        }

        public void Dispose()
        {
       	   _instrument.ConnectedStateChanged -=  InstrumentConnectedStateChanged;
        }

        public ObservableCollection<MaintenanceOperation> MaintenanceOperations => _operations;
    }
}
