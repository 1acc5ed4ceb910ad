/*
 * SignalR client for the aggregator hub. Start-channel lists pushed by the server are cached in
 * StartChannels. The public methods forward parameter, channel-control and method-list requests
 * through the base Invoke, each keyed by GetCurrentMethod().
 */
using System.Threading.Tasks;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.ProxyModel;
using Microsoft.AspNetCore.SignalR.Client;

namespace Rennodex.DataManager.Panel.Communication
{
    public class AggregatorChannelClient : SignalClient
    {
        /// <summary>
        /// Null until the server first sends UpdateStartChannels, and each push replaces the whole
        /// array.
        /// </summary>
        public StartChannelProxy[] StartChannels { get; private set; }

        public AggregatorChannelClient(string url) : base(url)
        {
            // The type array tells SignalR how to deserialize the single argument, which the
            // handler then receives as objects[0].
            Connection.On("UpdateStartChannels", new[] { typeof(StartChannelProxy[]) }, OnUpdateStartChannels);
            Connection.On("UpdateParameters", new[] { typeof(UpdateParamBundle[]) }, UpdateParams);
        }

        private async Task UpdateParams(object[] arg)
        {
            var bundles = arg[0] as UpdateParamBundle[];
        }

        private async Task OnUpdateStartChannels(object[] objects)
        {
            // An argument of any other type leaves the previous array in place.
            if (!(objects[0] is StartChannelProxy[] channels))
                return;

            StartChannels = channels;
        }

        public async Task<ParamProxy> GetParameter(ParamProxy param)
        {
            return await Invoke<ParamProxy>(GetCurrentMethod(), param);
        }

        public async Task<ParamProxy[]> GetParamsEx(int paramContext, int deviceContext, bool notification)
        {
            return await Invoke<ParamProxy[]>(GetCurrentMethod(), paramContext, deviceContext, notification);
        }

        public async Task SetParamEx(ParamProxy param)
        {
            // The result is typed as object and discarded. Callers that need the stored value read
            // it back, as PanelDataManager.SetParam does.
            await Invoke<object>(GetCurrentMethod(), param);
        }

        public async Task<bool> Start(int channel)
        {
            return await Invoke<bool>(GetCurrentMethod(), channel);
        }

        public async Task<bool> Stop(int channel)
        {
            return await Invoke<bool>(GetCurrentMethod(), channel);
        }

        public async Task<bool> RunMethod(int channel)
        {
            return await Invoke<bool>(GetCurrentMethod(), channel);
        }

        public async Task<string[]> GetMethods()
        {
            return await Invoke<string[]>(GetCurrentMethod());
        }

        public async Task<string[]> GetInstrumentMethods()
        {
            return await Invoke<string[]>(GetCurrentMethod());
        }
    }
}
