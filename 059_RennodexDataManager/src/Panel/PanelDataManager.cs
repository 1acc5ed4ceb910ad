/*
 * Process-wide registry holding one aggregator client per panel profile id, created and opened on
 * demand against a localhost port. Its methods block while they look up a profile's client and
 * forward parameter and start-channel requests to it.
 */
using System;
using System.Collections.Concurrent;
using Rennodex.DataManager.Panel.Communication;
using Rennodex.Converter.Logger;
using Rennodex.Panel.ProxyModel;

namespace Rennodex.DataManager.Panel
{
    public class PanelDataManager
    {
        public static PanelDataManager Instance { get; } = new PanelDataManager();

        private readonly ConcurrentDictionary<string, AggregatorChannelClient> _channels = new ConcurrentDictionary<string, AggregatorChannelClient>();

        private PanelDataManager()
        {
        }

        public AggregatorChannelClient CreateChannel(string profileId, int port)
        {
            EventsLogger.Info(this, $"Создаю канал связи с панелью {profileId} Порт: {port}");
            // For a profile that already has a channel, the existing client is returned and the
            // port argument is ignored. A new client is opened inside the factory, before it is
            // stored.
            return _channels.GetOrAdd(profileId, s =>
            {
                var client = new AggregatorChannelClient($"http://localhost:{port}/aggregator?Client=PanelDataManager");
                client.Open();
                return client;
            });
        }

        public AggregatorChannelClient DestroyChannel(string profileId)
        {
            EventsLogger.Info(this, "Удаляю канал связи с панелью " + profileId);
            if (!_channels.TryGetValue(profileId, out var channel))
                return null;

            // Waits for disposal to finish before removing the entry. The returned client is
            // already disposed, and an unknown profile gives null.
            channel.Dispose().Wait();
            _channels.TryRemove(profileId, out channel);
            return channel;
        }

        public AggregatorChannelClient GetChannel(string profileId)
        {
            if (!_channels.TryGetValue(profileId, out var channel))
                return null;

            return channel;
        }

        public ParamProxy[] GetParams(string profileId)
        {
            var channel = GetChannel(profileId);
            if (channel == null)
                return Array.Empty<ParamProxy>();

            // Result blocks until the hub replies, and a failed call surfaces as an
            // AggregateException. An unknown profile gives an empty array instead of null.
            return channel.GetParamsEx(0xFFFF, 0xFFFFF, false).Result;
        }

        public ParamProxy GetParam(string profileId, ParamProxy paramProxy)
        {
            var channel = GetChannel(profileId);
            if (channel == null)
                return null;

            return channel.GetParameter(paramProxy).Result;
        }

        public ParamProxy SetParam(string profileId, ParamProxy paramProxy)
        {
            var channel = GetChannel(profileId);
            if (channel == null)
                return null;

            channel.SetParamEx(paramProxy).Wait();

            // Reads the parameter back after the write, so the caller gets the hub's stored value,
            // or null when the profile has no channel.
            return GetParam(profileId, paramProxy);
        }

        public StartChannelProxy[] GetStartChannels(string profileId)
        {
            var channel = GetChannel(profileId);
            return channel?.StartChannels;
        }   
    }
}
