/*
 * Identifies a session channel by a string built from the owning instrument's plugin info and the
 * parameter id, together with the instrument and device references. Equality and hashing use all
 * three. Static helpers derive a display short id and map a parameter to a ChannelParamType.
 */
using System;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Channels {
	public class SessionChannelId {
		private readonly string _channelId;
		private readonly IInstrument _instrument;
		private readonly ChromatographDevice _instrumentDevice;

		public Param Param { get; }

		public SessionChannelId(Param param) {
			Param = param;
			_channelId = GetChannelId(param);
			_instrument = param.Owner;
			_instrumentDevice = param.Tag as ChromatographDevice;
		}

		public string ChannelId => _channelId;

		/// <summary>
		/// For non-signal parameters, the ChannelParamType name found at the end of the full id is
		/// removed, so an auxiliary parameter maps to its signal channel's id. If no type name ends
		/// the id, the result is null.
		/// </summary>
		public static string GetChannelId(Param param) {
			if (param == null) {
				return null;
			}

			var fullId = GetFullId(param);
			if (!param.Info.Category.HasFlag(ParamCategory.Signal)) {
				return Enum.GetValues(typeof(ChannelParamType)).OfType<ChannelParamType>().Select(t => t.ToString()).Where(t => fullId != null && fullId.EndsWith(t)).Select(t => fullId.Replace(t, "")).FirstOrDefault();
			}

			return fullId;
		}

		/// <summary>
		/// Returns null unless the owner's tag is InstrumentInfo. Colons become underscores, e.g.
		/// plugin "gc", index 1, device "D", number 2, param "Sig:1" give "gc_1_D2Sig_1".
		/// </summary>
		private static string GetFullId(Param param) {
			if (param?.Owner?.Tag is not InstrumentInfo info) {
				return null;
			}

			return ($"{info.PluginId}_{info.Index}_{param.Id.DeviceId}{param.Id.DeviceNumber}{param.Id.ParamId}").Replace(":", "_");
		}

		/// <summary>
		/// A non-empty subId wins and is upper-cased. If the device does not have exactly one
		/// integrable parameter, or this parameter is not integrable, the id is
		/// namespace.device.first part of the parameter id before ", ". Otherwise it is the device
		/// id, or "" when that is null.
		/// </summary>
		public static string GetShortId(Param param, string subId) {
			if (param.Tag is not ChromatographDevice d) {
				return null;
			}

			var inst = param.Owner;
			if (inst == null) {
				return null;
			}

			var devId = param.Id.DeviceId;

			if (!string.IsNullOrEmpty(subId)) {
				return subId.ToUpper();
			}

			if (d.Params.ToArray().Count(p => p.Info.Integrable) != 1 || !param.Info.Integrable) {
				return $"{inst.NameSpace}.{devId}.{param.Id.ParamId?.Split(", ")[0]}";
			}

			return devId ?? "";
		}

		public static ChannelParamType GetParamType(Param param, Param signalParam) {
			var paramId = param.Id.ParamId;

			// Strips the signal parameter's id when this id starts with it and differs from it,
			// e.g. "FIDBase" with signal "FID" becomes "Base". The rest must then equal an enum
			// name exactly, or Unknown is returned.
			if (signalParam != null && paramId != signalParam.Id.ParamId && paramId.IndexOf(signalParam.Id.ParamId) == 0) {
				paramId = paramId.Replace(signalParam.Id.ParamId, "");
			}

			foreach (var t in Enum.GetValues(typeof(ChannelParamType)).OfType<ChannelParamType>()) {
				if (paramId == t.ToString()) {
					return t;
				}
			}
			return ChannelParamType.Unknown;
		}

		/// <summary>
		/// False when the parameter was null, when its owner lacked InstrumentInfo, or when a
		/// non-signal id had no matching type suffix.
		/// </summary>
		public bool IsValid => _channelId != null;

		public override bool Equals(object obj) {
			if (obj is not SessionChannelId channel) {
				return false;
			}
			if (channel == this) {
				return true;
			}

			return ChannelId == channel.ChannelId && channel._instrument == _instrument && channel._instrumentDevice == _instrumentDevice;
		}

		/// <summary>
		/// XOR of the same three members that Equals compares, so equal ids hash alike, with null
		/// members counting as 0.
		/// </summary>
		public override int GetHashCode() {
			return (_instrument?.GetHashCode() ?? 0) ^ (_instrumentDevice?.GetHashCode() ?? 0) ^ (_channelId?.GetHashCode() ?? 0);
		}
	}
}
