/*
 * Pairs a callback that receives ConnectionParameters for a found device with the DeviceType it
 * filters on.
 */
using System;
using Rennodex.Panel.Common;



namespace Rennodex.Panel.SimplePM3.Helpers
{
    class SearchSubscriber
    {
        public Action<ConnectionParameters> FindedAction { get; set; }
        public DeviceType DeviceFilter { get; set; }
    }

}
