/*
 * Copies ChannelSettings into a proxy and back. The way back writes only IsActive into an existing
 * target, so changes to Id, Name or IsInitialized on the proxy are never applied.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using System.Xml.Serialization;


namespace Rennodex.Panel3.Model
{
    public class ChannelSettingsProxy : NotifyPropertyChanged 
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Left out of XML serialization, so a serialized proxy carries only Id, Name and IsActive.
        /// </summary>
        [XmlIgnore]
        public bool IsInitialized { get; set; }
    }

    public static class ChannelSettingsProxyHelper
    {
        public static ChannelSettingsProxy ToProxy(this ChannelSettings source)
        {
            return new ChannelSettingsProxy()
            {
                Id = source.Id,
                Name = source.Name,
                IsActive = source.IsActive,
                IsInitialized = source.IsInitialized
            };
        }

        public static void ToChannelSettings(this ChannelSettingsProxy source, ChannelSettings target)
        {        
            target.IsActive = source.IsActive;
        }
    }
}
