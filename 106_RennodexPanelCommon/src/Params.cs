using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// The parameters of an instrument, addressed by device id, device number and parameter id.
    /// Reading an address that holds no parameter gives null; writing one adds the parameter or
    /// replaces the one stored there.
    /// </summary>
    [Serializable]
    public class Params : ObservableCollection<Param>
    {
        public Param this[string deviceId, int number, string paramId]
        {
            get => this[new Id(deviceId, number, paramId)];
            set => this[new Id(deviceId, number, paramId)] = value;
        }

        public Param this[Id key]
        {
            get => this.FirstOrDefault(p => key.Equals(p.Id));
            set
            {
                var index = IndexOf(this.FirstOrDefault(p => key.Equals(p.Id)));
                if (value == null)
                {
                    if (index >= 0)
                    {
                        RemoveAt(index);
                    }
                }
                else if (index >= 0)
                {
                    this[index] = value;
                }
                else
                {
                    Add(value);
                }
            }
        }
    }
}
