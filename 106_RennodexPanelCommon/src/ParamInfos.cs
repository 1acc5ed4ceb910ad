using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// The parameter descriptions of an instrument.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot("ParamInfos")]
    public class ParamInfos : Collection<ParamInfo>
    {
        /// <summary>
        /// Description of a parameter of a device, or null when there is none.
        /// </summary>
        public ParamInfo this[string deviceId, string paramId] =>
            this.FirstOrDefault(i => i.Id.DeviceId == deviceId && i.Id.ParamId == paramId);

        public void AddRange(IEnumerable<ParamInfo> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}
