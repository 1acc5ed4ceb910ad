/*
 * Holds one component of a sample: its name, concentration, channel name and standard. Each setter
 * goes through SetProperty, so bound views get change notifications. The concentration is created
 * empty on first read.
 */
using Rennodex.Panel.Periphery.Common.Helpers;
using System;
using Rennodex.Panel.Periphery.Common.Properties;

namespace Rennodex.Panel.Periphery.Common
{
    [Serializable]
    public class ComponentInfo : NotifyPropertyChanged
    {
        private string _name;
        private ConcentrationInfo _concentration;
        private string _channelName;
        private string _standard;

        public ComponentInfo()
        {
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public ConcentrationInfo Concentration
        {
            // Creating the object on first read means callers get a ConcentrationInfo with zero
            // value and zero delta instead of null. This holds even after Concentration was set to
            // null, though that re-creation raises no notification.
            get { return _concentration ?? (_concentration = new ConcentrationInfo()); }
            set { SetProperty(ref _concentration, value); }
        }

        public string ChannelName
        {
            get { return _channelName; }
            set { SetProperty(ref _channelName, value); }
        }

        public string Standard
        {
            get { return _standard; }
            set { SetProperty(ref _standard, value); }
        }

        public static ComponentInfo Default
        {
            get
            {
                return null;
            }
        }
    }
}
