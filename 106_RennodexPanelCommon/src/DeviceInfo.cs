using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Description of a device that parameters belong to.
    /// </summary>
    [Serializable]
    public class DeviceInfo : NotifyPropertyChanged, IDeviceInfo
    {
        private string _name;

        public DeviceInfo()
        {
        }

        /// <summary>
        /// The device id also serves as its name until a name is given.
        /// </summary>
        public DeviceInfo(string id, DeviceCategory category, string description)
        {
            Id = id;
            _name = id;
            Category = category;
            Description = description;
        }

        public string Id { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public DeviceCategory Category { get; set; }

        public string Description { get; set; }

        public string Comment { get; set; }
    }
}
