/*
 * Holds one search's state: the subscribers to notify, the devices found so far, and a volatile
 * IsActual flag so that other threads see it once it is cleared.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;



namespace Rennodex.Panel.SimplePM3.Helpers
{
    class SearchSession
    {
        public readonly List<SearchSubscriber> Subscribers = new List<SearchSubscriber>();
        public readonly List<FoundDevice> Found = new List<FoundDevice>();
        public volatile bool IsActual = true;
        public bool Skip55 { get; set; }
    }

}
