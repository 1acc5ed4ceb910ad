using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common.Modes
{
    /// <summary>
    /// Instrument side of a method: the assigned values of an instrument's mode parameters as XML
    /// (&lt;Mode PluginId Version Type&gt;&lt;Param Device Number Id Value/&gt;...&lt;/Mode&gt;), values as
    /// invariant text; read back into the instrument's parameters of the same keys.
    /// </summary>
    public static class ModeHelper
    {
        private static readonly (ModeType Mode, ParamCategory Category)[] Categories =
        {
            (ModeType.Mode, ParamCategory.Mode), (ModeType.Config, ParamCategory.Config), (ModeType.Expert, ParamCategory.Expert),
            (ModeType.Ignition, ParamCategory.Ignition), (ModeType.Cooling, ParamCategory.Cooling)
        };

        private static ParamCategory ToCategory(ModeType modeType)
        {
            return Categories.Where(c => (modeType & c.Mode) != 0).Aggregate((ParamCategory)0, (a, c) => a | c.Category);
        }

        /// <summary>
        /// The params whose info lists one of the categories of the mode type; with withoutInfo,
        /// params that have no info (made before their description was known) are taken too.
        /// </summary>
        public static IEnumerable<Param> GetParamsForMode(IEnumerable<Param> @params, ModeType modeType, bool withoutInfo = false)
        {
            var category = ToCategory(modeType);
            return @params.Where(p => p.Info == null || p.Info.IsDummy ? withoutInfo : (p.Info.Category & category) != 0).ToArray();
        }

        public static string GetModeXml(ModeType modeType, Func<ModeType, IEnumerable<Param>> paramsGetter, string pluginId, string version)
        {
            var root = new XElement("Mode", new XAttribute("PluginId", pluginId ?? string.Empty),
                new XAttribute("Version", version ?? string.Empty), new XAttribute("Type", modeType));
            foreach (var param in paramsGetter(modeType).Where(p => p.Assigned != null))
            {
                root.Add(new XElement("Param", new XAttribute("Device", param.Id.DeviceId), new XAttribute("Number", param.Id.DeviceNumber),
                    new XAttribute("Id", param.Id.ParamId), new XAttribute("Value", ToText(param.Assigned))));
            }
            return root.ToString();
        }

        public static void SetModeXml(IInstrument instrument, ModeType modeType, string xml, Action<ParamInfos> loadParamInfos)
        {
            var infos = new ParamInfos();
            loadParamInfos?.Invoke(infos);
            foreach (var (key, text) in Read(xml))
            {
                var param = instrument.Params[key];
                if (param == null)
                    continue;
                var type = param.Info?.Type ?? infos[key.DeviceId, key.ParamId]?.Type ?? param.Assigned?.GetType() ?? typeof(string);
                param.Assigned = Serializer.ToValue(text, type);
            }
        }

        /// <summary>
        /// The mode's parameters as params of their own, the instrument's left as they are: each
        /// described by the engine from the loaded descriptions (else the instrument's param of the
        /// same key) and its value typed as SetModeXml types it.
        /// </summary>
        public static Params RestoreParams(string xml, Action<ParamInfos> loadParamInfos, ParamInfoEngine engine, IInstrument instrument)
        {
            var infos = new ParamInfos();
            loadParamInfos?.Invoke(infos);
            var result = new Params();
            foreach (var (key, text) in Read(xml))
            {
                var existing = instrument?.Params[key];
                var param = new Param(key.DeviceId, key.DeviceNumber, key.ParamId, existing?.Info, instrument);
                param.Info = engine?.GetInfo(param, result, infos, null, null) ?? param.Info;
                var type = param.Info?.Type ?? existing?.Assigned?.GetType() ?? typeof(string);
                param.Assigned = Serializer.ToValue(text, type);
                result[key] = param;
            }
            return result;
        }

        /// <summary>
        /// Null when the instrument can take the mode; else one line per parameter it cannot take:
        /// unknown to the instrument, or refused by check (check gives false or a text for a
        /// parameter; null or true passes it). check gets the instrument's param and the mode's value
        /// as a param of the same key.
        /// </summary>
        public static string CheckMode(IInstrument instrument, ModeType modeType, string xml, int startChannel, Func<Param, Param, object> check)
        {
            var errors = new List<string>();
            foreach (var (key, text) in Read(xml))
            {
                var param = instrument.Params[key];
                if (param == null)
                {
                    errors.Add($"{key}: unknown");
                    continue;
                }
                var modeParam = new Param(param) { Assigned = text };
                var result = check?.Invoke(param, modeParam);
                if (result is string message)
                    errors.Add($"{key}: {message}");
                else if (result is false)
                    errors.Add($"{key}: {text}");
            }
            return errors.Count == 0 ? null : string.Join(Environment.NewLine, errors);
        }

        /// <summary>
        /// One line per mode parameter: its name (or key) and its assigned value.
        /// </summary>
        public static string GetModeText(IEnumerable<Param> @params)
        {
            return string.Join(Environment.NewLine, GetParamsForMode(@params, ModeType.All).Where(p => p.Assigned != null)
                .Select(p => $"{p.Info?.Name ?? p.Id.ToString()} = {ToText(p.Assigned)}"));
        }

        private static string ToText(object value)
        {
            return value is System.Collections.IEnumerable values ? Serializer.ToString(values) : Serializer.ToString(new[] { value });
        }

        private static IEnumerable<(Id Key, string Text)> Read(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                yield break;
            foreach (var element in XElement.Parse(xml).Elements("Param"))
            {
                yield return (new Id((string)element.Attribute("Device"), (int)element.Attribute("Number"), (string)element.Attribute("Id")),
                    (string)element.Attribute("Value"));
            }
        }
    }
}
