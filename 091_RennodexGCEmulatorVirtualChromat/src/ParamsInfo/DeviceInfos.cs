/*
 * List of per-device wrappers, built by grouping parameter infos by their Device, one wrapper per
 * distinct device, with lookup by device id.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common;

namespace Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo
{
    public class DeviceInfos : List<DeviceInfoWrapper>
    {
        private readonly ParamInfos _paramInfos;

        public DeviceInfos(ParamInfos paramInfos)
        {
            _paramInfos = paramInfos;
            var devs = _paramInfos.GroupBy(info => info.Device);
            foreach (var dev in devs)
            {
                Add(new DeviceInfoWrapper(dev));
            }
        }

        /// <summary>
        /// Returns the first wrapper whose Id matches, or null; the comparison is case-sensitive.
        /// </summary>
        public DeviceInfoWrapper this[string id] => this.FirstOrDefault(di => di.Id == id);
    }
}
