/*
 * Plugin metadata for the SFD namespace. GetInstrument throws NotSupportedException, so no
 * instrument is created through it. Id returns the ID constant, and every other member is an
 * auto-property left at its default value until something assigns it.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.HPLC.Rennodex.SFD
{
    public class Plugin : IPlugin

    {
        public const string ID = "Rennodex.Panel.HPLC.Rennodex.SFD";

        public string Id => ID;

        public string Name { get; set; }

        public IInstrument GetInstrument()
        {
            throw new System.NotSupportedException();
        }

        public string PluginIcon { get; set; }

        public string PluginSvg { get; set; }

        public string DefaultConnectionParameters { get; set; }

        public System.Collections.Generic.IEnumerable<ConnectionType> SupportedConnectionTypes { get; set; }

        public DeviceType DeviceType { get; set; }

        public InstrumentCategory InstrumentCategory { get; set; }
    }
}
