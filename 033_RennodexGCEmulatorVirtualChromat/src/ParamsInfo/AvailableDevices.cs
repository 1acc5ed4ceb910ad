/*
 * Loads parameter descriptions once from an XML file beside the running assembly and groups them
 * into devices. ParamInfos is read lazily on first access and cached. Items builds a DeviceInfos
 * from it on first access, so reading Items triggers the load. DeviceInfos groups parameters by
 * their Device object, wrapping each group in a DeviceInfoWrapper, and its string indexer finds a
 * wrapper by the device id taken from that group's first parameter.
 */
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo
{
    public static class AvailableDevices
    {
        private static DeviceInfos _items = null;
        public static DeviceInfos Items
        {
            get
            {
                if (_items != null) { return _items; }
                // Built only once, so parameters added to ParamInfos later never appear in Items.
                return _items = new DeviceInfos(ParamInfos);
            }
        }

        private static ParamInfos _paramInfos = null;
        public static ParamInfos ParamInfos
        {
            get
            {
                if (_paramInfos != null) { return _paramInfos; }

                // Assigned before loading so that a failed read still leaves a cached, empty
                // collection, and later calls do not retry the file.
                _paramInfos = new ParamInfos();

                // A failure while opening, parsing or regrouping is swallowed, and the collection
                // is returned as it stands at that point.
                try
                {
                    var fileName = GetParamInfosFileName();
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        Serializer.Deserialize(_paramInfos, XmlReader.Create(stream));
                    }
                    // Each description reads its own device description: the parameters of one device id share one,
                    // so that DeviceInfos groups them into one device.
                    foreach (var device in _paramInfos.GroupBy(info => info.Device?.Id))
                        foreach (var info in device)
                            info.Device = device.First().Device;
                }
                catch { }

                return _paramInfos;
            }
        }

        private static string GetParamInfosFileName()
        {
            var fileName = @"PM3_ParamInfos_Rus.xml";
            // Resolved against the folder of the executing assembly, not the working directory.
            var filePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return Path.Combine(filePath, fileName);
        }
    }

    [System.Diagnostics.DebuggerDisplay(@"{DeviceInfo.Category} - {DeviceInfo.Name} [{ParamInfos.Count}]")]
    public class DeviceInfoWrapper
    {
        public DeviceInfo DeviceInfo { get; set; }

        private readonly ParamInfos _paramInfos = new ParamInfos();

        /// <summary>
        /// The group key becomes the device, and GroupBy compares DeviceInfo keys with default
        /// equality. That is why ParamInfos makes all parameters of one id share one instance.
        /// </summary>
        public DeviceInfoWrapper(IGrouping<DeviceInfo, ParamInfo> paramsGroup)
        {
            DeviceInfo = paramsGroup.Key;
            _paramInfos.AddRange(paramsGroup);
        }

        public string Id
        {
            get
            {
                // The id comes from the first parameter's DeviceId. An empty list gives null.
                return _paramInfos.Any() ? _paramInfos[0].Id.DeviceId : null;
            }
        }

        public ParamInfos ParamInfos
        {
            get
            {
                return _paramInfos;
            }
        }
    }

    public class DeviceInfos : List<DeviceInfoWrapper>
    {
        private readonly ParamInfos _paramInfos;

        public DeviceInfos(ParamInfos paramInfos)
        {
            _paramInfos = paramInfos;
            // Parameters with a null Device form their own group, which gets a null DeviceInfo.
            foreach (var paramsGroup in _paramInfos.GroupBy(info => info.Device))
            {
                Add(new DeviceInfoWrapper(paramsGroup));
            }
        }

        public DeviceInfoWrapper this[string id]
        {
            get
            {
                // Linear search that returns the first wrapper whose id matches, or null when none
                // does.
                return this.FirstOrDefault(di => di.Id == id);
            }
        }
    }
}
