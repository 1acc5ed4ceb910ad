using System.Diagnostics;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo
{
    /// <summary>
    /// Wrapper for grouping parameter infos
    /// </summary>
    [DebuggerDisplay("{DeviceInfo.Category} - {DeviceInfo.Name} [{ParamInfos.Count}]")]
    public class DeviceInfoWrapper
    {
        /// <summary>
        /// Group key
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }

        private readonly ParamInfos _paramInfos = new ParamInfos();

        /// <summary>
        /// Creates wrapper
        /// </summary>
        /// <param name="paramsGroup">Algrouping parameters infos</param>
        public DeviceInfoWrapper(IGrouping<DeviceInfo, ParamInfo> paramsGroup)
        {
            // The group key becomes the wrapper's key; the group's infos are copied into the
            // wrapper's own list so later changes go through ParamInfos.
            DeviceInfo = paramsGroup.Key;
            _paramInfos.AddRange(paramsGroup);
        }

        /// <summary>
        /// An identifier of infos which is grouped
        /// </summary>
        public string Id => _paramInfos.Any() ? _paramInfos[0].Id.DeviceId : null;

        /// <summary>
        /// Grouped parameters infos
        /// </summary>
        public ParamInfos ParamInfos => _paramInfos;
    }
}
