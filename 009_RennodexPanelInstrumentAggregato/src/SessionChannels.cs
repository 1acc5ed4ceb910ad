/*
 * Keeps an observable list of session channels in step with a parameter collection. Each parameter
 * flagged as a signal gets a new SessionChannel built with the session's channel settings. Other
 * parameters only feed an existing integrable channel whose device matches their tag. If the
 * source raises change notifications, later additions and removals go through the same subscribe
 * and unsubscribe steps as the initial set. Dispose detaches from those notifications, disposes
 * every channel and empties the list.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class SessionChannels : ObservableCollection<ISessionChannel>, IDisposable
    {
        private readonly IEnumerable<Param> _params;
        private readonly string _settings;

        public Nc.AggregatorSession Session { get; }

        public SessionChannels(IEnumerable<Param> @params, Nc.AggregatorSession session)
        {
            Session = session;
            _params = @params;
            _settings = session.ChannelsSettings;
            // A source without change notifications is read once here, so later changes to it are
            // never reflected.
            if (@params is INotifyCollectionChanged colCh)
                colCh.CollectionChanged += ParamsCollectionChanged;
            ParamsAdded(_params);
        }

        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Replace change carries both lists, so the new items are processed before the old
            // ones are removed.
            if (e.NewItems != null)
                ParamsAdded(e.NewItems.OfType<Param>());
            if (e.OldItems != null)
                ParamsRemoved(e.OldItems.OfType<Param>());
        }

        private void ParamsAdded(IEnumerable<Param> @params)
        {
            @params.ProcessAll(SubscribeParam);
        }

        private void ParamsRemoved(IEnumerable<Param> @params)
        {
            @params.ProcessAll(UnsubscribeParam);
        }

        private void SubscribeParam(Param param)
        {
            try
            {
                // HasFlag accepts any combined category that includes Signal.
                if (param.Info.Category.HasFlag(ParamCategory.Signal))
                {
                    var channelId = new SessionChannelId(param);
                    var settings = _settings;
                    var channel = new SessionChannel(channelId, Session, settings);
                    if (param.Info.Integrable)
                    {
                        // If an integrable signal's tag is not a ChromatographDevice, the method
                        // returns and the channel built above is never added.
                        if (!(param.Tag is ChromatographDevice instrument))
                            return;
                        // Integrable channels take their info from every parameter of the owning
                        // device, and from the signal parameter itself, which the device is given
                        // later on the panel thread.
                        instrument.Params.ProcessAll(p => channel.UpdateChannelInfo(p));
                        channel.UpdateChannelInfo(param);
                    }
                    else
                        channel.UpdateChannelInfo(param);

                    Add(channel);
                }
                else
                {
                    // A non-signal parameter reaches a channel only when that channel's signal
                    // parameter is integrable and its device is the very object in the parameter's
                    // tag. This lets device parameters that arrive after the signal still update
                    // its channel. With no such channel, the parameter is ignored.
                    var channel = this.OfType<SessionChannel>().FirstOrDefault(ch =>
                        ch.Info != null &&
                        ((ChannelInfo)ch.Info).SignalParam != null &&
                        ((ChannelInfo)ch.Info).SignalParam.Info.Integrable &&
                        ((ChannelInfo)ch.Info).Device == param.Tag);

                    if (channel == null)
                        return;
                    channel.UpdateChannelInfo(param);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or updating a channel is logged with a fixed
                // identifier and does not reach the caller.
                EventsLogger.Error(this, ex, "{EDB0D2D4-817C-4C35-A5FE-58AFF52B2FC4}");
            }
        }

        private void UnsubscribeParam(Param param)
        {
            // Only a channel whose signal parameter is this exact object matches, so removing a
            // non-signal parameter removes nothing. Only the first match is removed.
            var channel = this.OfType<SessionChannel>().FirstOrDefault(ch => ((ChannelInfo)ch.Info).SignalParam == param);
            if (channel == null)
                return;
            Remove(channel);
        }

        public void Dispose()
        {
            if (_params is INotifyCollectionChanged colCh)
                colCh.CollectionChanged -= ParamsCollectionChanged;
            // Channels are disposed before Clear drops them from the list.
            this.ProcessAll(ch => ch.Dispose());
            Clear();
        }
    }
}
