/*
 * Represents one signal channel of an acquisition session. It combines an identity
 * (SessionChannelId), cached parameter info (ChannelInfo) and a ChannelWriter, which Start creates
 * and Stop relaxes and disposes. Static helpers split and join channel lists on the "; " separator
 * and build channels from signal parameters. Counter raises property-change notification.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Channels {
	[DebuggerDisplay("{Id.ChannelId}")]
	public class SessionChannel : NotifyPropertyChanged, ISessionChannel {
		/// <summary>
		/// Lets listeners compare a changed property name against Counter without repeating the
		/// literal.
		/// </summary>
		public static string CounterPropertyName = nameof(Counter);
		public const string ChannelsSeparator = "; ";

		private readonly SessionChannelId _id;
		private readonly ChannelInfo _info;
		private ChannelWriter _channelWriter;
		private int _counter;

		public SessionChannel(SessionChannelId id, AggregatorSession session, string settings) {
			_info = new ChannelInfo(id);
			_id = id;
			Settings = settings;
		}

		public string Id => _id.ChannelId;

		public IChannelInfo Info => _info;

		public string Settings { get; }

		/// <summary>
		/// Kicks the device notifier only when the cached signal parameter's tag is a
		/// ChromatographDevice. Otherwise it does nothing.
		/// </summary>
		private void NotifyDevice() {
			if (Info == null || _info.SignalParam == null) {
				return;
			}

			if (_info.SignalParam.Tag is not ChromatographDevice d) {
				return;
			}

			d.KickNotifier();
		}

		public IChannelWriter ChannelWriter => _channelWriter;

		public void UpdateChannelInfo(Param param) {
			_info.UpdateParamsСache(param);
		}

		/// <summary>
		/// Each call creates a new writer. ActualFrequency takes the configured frequency before
		/// Compose runs, so the writer works with that value.
		/// </summary>
		public void Start(double analysisTime, string storageFolder) {
			_channelWriter = new ChannelWriter(this, storageFolder);
			_info.ActualFrequency = _info.Frequency;
			_channelWriter.Compose(analysisTime);
		}

		/// <summary>
		/// Does nothing if Start was never called.
		/// </summary>
		public void Stop() {
			if (_channelWriter == null) {
				return;
			}

			_channelWriter.Relax();
			_channelWriter.Dispose();
		}

		public int Counter {
			get => _counter;
			set => SetProperty(ref _counter, value);
		}

		/// <summary>
		/// Null or empty input gives an empty sequence, and empty pieces are dropped. For example,
		/// "a; ; b" gives "a" and "b", while "a;b" stays a single entry because the separator
		/// includes the space.
		/// </summary>
		public static IEnumerable<string> GetChannelsStr(string source) {
			if (string.IsNullOrEmpty(source)) {
				return new string[0];
			}

			return source.Split(new[] { ChannelsSeparator }, System.StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Only parameters flagged as Signal become channels. Every channel gets the same settings
		/// string and a null session, and its info cache is loaded from its own parameter.
		/// </summary>
		public static SessionChannel[] GetChannels(Param[] @params, string channelsSettingsStr) {
			var channels = new List<SessionChannel>();
			foreach (var param in @params.Where(p => p.Info.Category.HasFlag(ParamCategory.Signal))) {
				var channel = new SessionChannel(new SessionChannelId(param), null, channelsSettingsStr);
				((ChannelInfo)channel.Info).UpdateParamsСache(param);
				channels.Add(channel);
			}
			return channels.ToArray();
		}

		public static string ChannelsToChannelsSettings(IEnumerable<string> channels) {
			return string.Join(ChannelsSeparator, channels);
		}

		public void Dispose() {
			Stop();
			_channelWriter?.Dispose();
		}
	}
}
