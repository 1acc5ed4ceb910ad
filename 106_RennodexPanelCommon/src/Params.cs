using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// The parameters of an instrument, addressed by device id, device number and parameter id.
    /// Reading an address that holds no parameter gives null; writing one adds the parameter or
    /// replaces the one stored there.
    /// </summary>
    [Serializable]
    public class Params : IndexedObservableCollection<Id, Param>
    {
        public Param this[string deviceId, int number, string paramId]
        {
            get => this[new Id(deviceId, number, paramId)];
            set => this[new Id(deviceId, number, paramId)] = value;
        }

        public void AddRange(IEnumerable<Param> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}
