/*
 * Creates a ComponentChannel for every scan of every MRM component in the instrument's method. It
 * feeds each centroid scan to all of those channels and returns the scan unchanged. Channels are
 * announced through ChannelCreated only when their first in-window scan arrives, not at
 * construction.
 */
using System;
using System.Collections.Generic;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MSD.Model.Mode;

namespace Rennodex.Panel.Instrument.Aggregator.ChannelBuilder
{
    internal class ComponentChannelBuilder
    {
        private readonly UiMsdMethod _method;
        private readonly ComponentChannel[] _channels;

        public ComponentChannelBuilder(IMSDInstrument instrument)
        {
            // The mode is expected to be a UiMsdMethod with an MrmScan, because the loop below
            // reads it at once.
            _method = instrument.MsdMode as UiMsdMethod;

            // Ids count up from 1000 across all component/scan pairs. Example: two components with
            // 3 and 1 scans get ids 1000 to 1003.
            var id = 1000;
            var channels = new List<ComponentChannel>();

            foreach (var component in _method.MrmScan.Components)
            {
                foreach (var scan in component.Scans)
                {
                    channels.Add(new ComponentChannel(component, scan, _method, instrument) { Id = id++ });
                }
            }

            _channels = channels.ToArray();
            _channels.ProcessAll(ch => ch.Started += ChannelStarted);
        }

        private void ChannelStarted(ComponentChannel channel)
        {
            ChannelCreated?.Invoke(channel);
        }

        public CentroidScan Process(CentroidScan scan)
        {
            if(_method.MrmScan.Components.Length == 0)
            {
                return scan; //нет MRM компонентов
            }

            foreach (var channel in _channels)
            {
                channel.ProcessScan(scan);
            }

            return scan;
        }

        public event Action<ComponentChannel> ChannelCreated;
    }
}
