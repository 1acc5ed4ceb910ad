/*
 * Describes one channel of a session. Param is the source value, and Name, IsInitialized and Id
 * are derived from it. Param and IsInitialized are not serialized, so a loaded ChannelSettings
 * keeps only Id and IsActive. It counts as uninitialized until Param is assigned.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
    public class ChannelSettings : Rennodex.Panel.Common.Helpers.NotifyPropertyChanged
    {
        private string _id;
        private bool _isActive;
        private Param _param;

        public static string NamePropertyName = "Name";
        public static string IsActivePropertyName = "IsActive";
        public static string IsInitializedPropertyName = "IsInitialized";
        public static string ParamPropertyName = "Param";
        public string IdPropertyName = "Id";

        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, IdPropertyName); }
        }

        public string Name
        {
            get { return ChannelNameHelper.GetChannelName(Param); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, IsActivePropertyName); }
        }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public bool IsInitialized
        {
            get { return Param != null; }
        }

        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Browsable(false)]
        internal Param Param
        {
            get { return _param; }
            // Also notifies IsInitialized and Name, since both are computed from Param. It then
            // recomputes Id through the Id setter, which raises its own notification.
            set
            {
                SetProperty(ref _param, value, IsInitializedPropertyName, NamePropertyName);
                Id = SessionChannelId.GetChannelId(Param);
            }
        }
    }
}
