/*
 * Converts between an Aggregator's live state and a serialized InstrumentMethod, and renders
 * instrument modes as text and as mode-config item lists. GetInstrumentMethod builds one
 * "Aggregator" item from the engine plus one item per instrument, and GetModeXml serializes that
 * result. SetModeXml and GetMode reverse the path, and GetMode can first resolve a "file:"
 * reference through the settable FromChromatogramModeGetter. GetModeConfigEx walks each
 * instrument's parameters filtered by category, and hands switch and program parameters to the
 * Build helpers, which rewrite their args and fmt. Method items are matched to instruments through
 * ToInstrumentId.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using Analytic4.Model;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers;

public static class ModeHelper
{
    /// <summary>
    /// Adds the items one by one, so the collection raises a separate change notification for each
    /// item.
    /// </summary>
    public static void AddRange<T>(this ObservableCollection<T> target, IEnumerable<T> items)
    {
        foreach (var item in items)
            target.Add(item);
    }
    /// <summary>
    /// Used both to join column summaries and inside the program format templates built by
    /// BuildProg.
    /// </summary>
    private const string Separator = "; ";


    /// <summary>
    /// When set, GetMode passes it the whole string, "file:" prefix included, and deserializes
    /// whatever it returns.
    /// </summary>
    public static Func<string, string>? FromChromatogramModeGetter { get; set; }

    public static InstrumentMethod GetInstrumentMethod(this Aggregator aggregator)
    {
        var instruments = aggregator.Instruments;
        var method = new InstrumentMethod();
        // The aggregator's own item comes first and carries the engine mode; SetModeXml and
        // GetAnalysisTime locate it by PluginId "Aggregator".
        var item = new MethodItem
        {
            PluginId = "Aggregator", InstrumentId = "Aggregator", ModeXml = aggregator.Engine.GetModeXml()
        };
        method.Items.Add(item);

        // InstrumentIndex is stored alongside InstrumentId so that SetModeXml can fall back on a
        // PluginId plus index match.
        method.Items.AddRange(instruments.Select(i => new MethodItem()
        {
            PluginId = i.Key.PluginId,
            InstrumentIndex = i.Key.Index,
            InstrumentId = ToInstrumentId(i.Key),
            ModeXml = i.Value.GetModeXml(ModeType.All)
        }));

        return method;
    }

    public static string GetModeXml(this Aggregator aggregator)
    {
        var method = aggregator.GetInstrumentMethod();
        return Serializer.SerializeToStrig(method, null);
    }

    public static void SetModeXml(this Aggregator aggregator, string modeStr, ModeType modeType)
    {
        // When GetMode returns null, the aggregator is left unchanged.
        var method = GetMode(modeStr);
        if (method == null)
            return;

        // Sessions and channels are paired by position; if the method has fewer channels, the
        // remaining sessions keep their current settings.
        for (var i = 0; i < aggregator.Profile.Sessions.Count; i++)
        {
            if (method.Channels.Count <= i)
                break;
            aggregator.Profile.Sessions[i].ChannelsSettings = method.Channels[i];
        }

        var item = method.Items.FirstOrDefault(i => i.PluginId == "Aggregator");

        if (item != null)
            aggregator.Engine.SetModeXml(item.ModeXml);

        foreach (var i in aggregator.Instruments)
        {
            // The match is tried by InstrumentId first, then by PluginId together with
            // InstrumentIndex.
            var methodItem = method.Items.FirstOrDefault(i1 => i1.InstrumentId == ToInstrumentId(i.Key));
            if (methodItem == null)
            {
                methodItem = method.Items.FirstOrDefault(i1 => i1.PluginId == i.Key.PluginId && i1.InstrumentIndex == i.Key.Index);
                // If an instrument has no matching item, only that instrument is skipped.
                if (methodItem == null)
                    continue;
            }

            i.Value.SetModeXml(modeType, methodItem.ModeXml);
        }

        // The engine mode is applied both before and after the instruments, so the engine's
        // setting is the last one written.
        if (item != null)
            aggregator.Engine.SetModeXml(item.ModeXml);
    }

    public static InstrumentMethod? GetMode(string modeStr)
    {
        // The string is treated as a file reference only when the getter is set, the prefix
        // matches case-insensitively and the file exists after the prefix is stripped; otherwise
        // it is deserialized directly as method text.
        if (FromChromatogramModeGetter != null && modeStr.StartsWith("file:", StringComparison.InvariantCultureIgnoreCase) && File.Exists(modeStr.Substring("file:".Length)))
            modeStr = FromChromatogramModeGetter(modeStr);

        return Serializer.DeserializeFromString<InstrumentMethod>(modeStr, null);
    }


    public static string? CheckMode(this IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments, string modeStr, ModeType modeType, int start)
    {
        var method = GetMode(modeStr);
        if (method == null)
            return null;

        // Stays null when no instrument reports a message; messages are concatenated with no
        // separator between them.
        string? retval = null;

        foreach (var i in instruments)
        {
            // Only the InstrumentId match is used here, with no PluginId and index fallback as in
            // SetModeXml.
            var methodItem = method.Items.FirstOrDefault(i1 => i1.InstrumentId == ToInstrumentId(i.Key));
            if (methodItem == null)
                continue;

            if (i.Value.CheckMode(modeType, methodItem.ModeXml, start) is { } message)
                retval += message;
        }

        return retval;
    }

    public static string GetModeText(this IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments, string instrumentMethod)
    {
        var modeText = new StringBuilder();
        modeText.AppendLine($"{instrumentMethod}");
        foreach (var v in instruments)
        {
            modeText.AppendLine($"[{v.Key.Name} - {v.Key.Index}]");
            // NUL characters in the mode text become CRLF line breaks; a null mode text appends an
            // empty line.
            modeText.AppendLine(v.Value.GetModeText?.Replace("\0", "\r\n"));
        }
        return modeText.ToString();
    }

    public static string GetColumnText(this IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments)
    {
        var summary = new List<string>();
        foreach (var instrument in instruments.ToArray())
        {
            var parameters = instrument.Value?.Params?.ToArray();
            if (parameters is null)
                continue;

            // Parameters with DeviceId "J" are grouped by DeviceNumber, one group per column. For
            // example, Name "X", ColumnLength 30 and ColumnDiametr 0.25 give "X 30 m × ⌀0.25 mm".
            // A group missing any of the three is skipped.
            var chromatographParams = parameters.Where(p => p.Id.DeviceId == "J");
            foreach (var group in chromatographParams.GroupBy(p => p.Id.DeviceNumber))
            {
                var name = group.FirstOrDefault(p => p.Id.ParamId == "Name")?.Assigned as string;
                var height = group.FirstOrDefault(p => p.Id.ParamId == "ColumnLength")?.Assigned;
                var diameter = group.FirstOrDefault(p => p.Id.ParamId == "ColumnDiametr")?.Assigned;
                if (string.IsNullOrWhiteSpace(name) || height is null || diameter is null)
                    continue;

                summary.Add($"{name.Trim()} {FormatColumnSize(height)} m × ⌀{FormatColumnSize(diameter)} mm");
            }
        }
        return string.Join(Separator, summary);
    }

    /// <summary>
    /// Formatting uses "0.##" with the invariant culture, so 30.0 becomes "30" and 0.254 becomes
    /// "0.25"; a value that is not IFormattable falls back to ToString.
    /// </summary>
    private static string FormatColumnSize(object value)
    {
        if (value is not IFormattable formattable)
            return value.ToString() ?? "";

        return formattable.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public static A4ModeConfig? GetModeConfigEx(this Aggregator aggregator, IAnalysisPackage package, ParamCategory category)
    {
        // If the package's device exposes mode-config parameters, it is added as one more
        // instrument, wrapped in ModeInstrumentWrapper.
        if (package.Device is IModeConfigParamsPeripheralDevice peripheralDevice)
            return aggregator.Instruments.Concat(
                new[]
                {
                    new KeyValuePair<InstrumentInfo, IInstrument>(
                            peripheralDevice.GetInstrumentInfo(),
                            new ModeInstrumentWrapper(peripheralDevice))
                }
            ).GetModeConfigEx(category);

        return aggregator.Instruments.GetModeConfigEx(category);
    }

    private static InstrumentInfo GetInstrumentInfo(this IModeConfigParamsPeripheralDevice device)
    {
        // Any missing link in the Communication chain gives a null PluginId; Index is fixed at 1.
        return new InstrumentInfo
        {
            PluginId = device?.Communication?.Channel?.Owner?.Id,
            Name = device?.Name,
            Index = 1
        };
    }

    /// <summary>
    /// Produces a flat list per instrument: an Instrument item, then for each device group a Device
    /// item followed by that group's Param items.
    /// </summary>
    public static A4ModeConfig GetModeConfigEx(this IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments, ParamCategory category)
    {
        var items = new List<A4ModeConfigItem>();
        foreach (var instr in instruments)
        {
            var instrItem = new A4ModeConfigItem
            {
                type = "Instrument",
                key = instr.Key.PluginId,
                args = new[] { $"{instr.Key.Name}-{instr.Key.Index}" },
            };
            items.Add(instrItem);

            var instrument = instr.Value;
            // Category is treated as bit flags: a parameter is included if any of its bits overlap
            // the requested ones.
            var parms = instrument.Params.Where(p => ((category) & p.Info.Category) != 0).ToArray();

            var lastGr = "";
            // Parameters are sorted by OrderNumber before grouping, so groups appear in order of
            // their lowest OrderNumber. Because each group is walked in one run, lastGr emits
            // exactly one Device item per group. lastGr starts from "" for each instrument.
            foreach (var pgr in parms.OrderBy(p => p.Info.OrderNumber).GroupBy(p => $"{p.Id.DeviceId}-{p.Id.DeviceNumber}"))
            {
                foreach (var p in pgr)
                {
                    var gr = $"{p.Id.DeviceId}-{p.Id.DeviceNumber}";
                    if (gr != lastGr)
                    {
                        // A qualified chromatograph uses its own name as the key; any other device
                        // uses DeviceId followed by "._V".
                        var key = p.Tag is ChromatographDevice chromatograph && chromatograph.IsNameQualified
                            ? chromatograph.Name
                            : p.Id.DeviceId + "._V";

                        instrItem = new A4ModeConfigItem { type = "Device", key = key, args = new[] { p.Id.DeviceNumber.ToString() } };
                        lastGr = gr;
                        items.Add(instrItem);
                    }

                    A4ModeConfigItem item;
                    // Pressure and vacuum parameters also carry the instrument's unit index as
                    // keyArgs; for example, PressureIndex 2 gives "C.PressUnits._E2".
                    if (p.Info.OriginalName is not null && p.Info.OriginalName.Contains(UnitMasks.Pressure))
                    {
                        item = new A4ModeConfigItem
                        {
                            type = "Param", key = p.Id.DeviceId + "." + p.Info.Id.ParamId + "._V",
                            keyArgs = new[] { $"C.PressUnits._E{instrument.Units.PressureIndex}" },
                            args = GetParamValues(p).ToArray()
                        };
                    }
                    else if (p.Info.OriginalName is not null && p.Info.OriginalName.Contains(UnitMasks.Vacuum))
                    {
                        item = new A4ModeConfigItem
                        {
                            type = "Param", key = p.Id.DeviceId + "." + p.Info.Id.ParamId + "._V",
                            keyArgs = new[] { $"C.VacuumUnits._E{instrument.Units.VacuumIndex}" },
                            args = GetParamValues(p).ToArray()
                        };
                    }
                    else
                    {
                        item = new A4ModeConfigItem
                        {
                            type = "Param", key = p.Id.DeviceId + "." + p.Info.Id.ParamId + "._V",
                            args = GetParamValues(p)
                        };
                    }

                    // These builders replace the args taken from GetParamValues, and some also set
                    // fmt.
                    if (p.Id.ParamId == "Switch")
                    {
                        if (p.Id.DeviceId == "VV")
                            BuildMultiPosSwitch(p, item); // поворотный клапан
                        else
                            BuildSwitch(p, item);
                    }
                    else if (p.Info is ProgInfo && p.Id.ParamId != "Program")
                        BuildProg(p, item);

                    items.Add(item);
                }
            }

        }

        return new A4ModeConfig { items = items.ToArray() };
    }

    /// <summary>
    /// Reads the values as (state, time) pairs, with a missing last time taken as 0. For example,
    /// [1, 0.5, 0, 2] gives fmt "({0}; {1})({2}; {3})" and args on, 0.5, off, 2, with each time
    /// written in the parameter's format.
    /// </summary>
    private static void BuildSwitch(Param param, A4ModeConfigItem item)
    {
        var values = param.GetValues<double>().ToArray();
        var steps = new List<KeyValuePair<double, double>>();
        for (var i = 0; i < values.Length; i += 2)
            steps.Add(new KeyValuePair<double, double>(values[i], i + 1 >= values.Length ? 0 : values[i + 1]));

        var args = new List<string>();
        item.fmt = "";
        var k = 0;
        foreach (var step in steps)
        {
            item.fmt += $"({{{k}}}; {{{k + 1}}})"; k += 2;
            args.Add(step.Key > 0 ? "Const.Device.on" : "Const.Device.off");
            args.Add(step.Value.ToString(param.Info.Format));
        }

        item.args = args.ToArray();
    }

    private class MultiPosStep
    {
        public double Time { get; set; }
        public double IsOn { get; set; }
        public int Position { get; set; }
    }

    /// <summary>
    /// Reads the values as (state, position, time) triples, with missing trailing values taken as
    /// 0. The position is shown 1-based, so [1, 0, 3] gives on, "1", 3.
    /// </summary>
    private static void BuildMultiPosSwitch(Param param, A4ModeConfigItem item)
    {
        var values = param.GetValues<double>().ToArray();
        var steps = new List<MultiPosStep>();
        for (var i = 0; i < values.Length; i += 3)
        {
            steps.Add(new MultiPosStep()
            {
                IsOn = values[i],
                Position = Convert.ToInt32(i + 1 >= values.Length ? 0 : values[i + 1]),
                Time = i + 2 >= values.Length ? 0 : values[i + 2]
            });
        }

        var args = new List<string>();
        item.fmt = "";
        var k = 0;
        foreach (var step in steps)
        {
            item.fmt += $"({{{k}}}; {{{k + 1}}}; {{{k + 2}}})"; k += 3;
            args.Add(step.IsOn > 0 ? "Const.Device.on" : "Const.Device.off");
            args.Add((step.Position + 1).ToString());
            args.Add(step.Time.ToString(param.Info.Format));
        }

        item.args = args.ToArray();
    }

    /// <summary>
    /// With no values, the args from GetParamValues remain; with one value, there is a single arg
    /// and no fmt.
    /// </summary>
    private static void BuildProg(Param param, A4ModeConfigItem item)
    {
        var values = param.GetValues<double>().ToArray();
        var format = param.Info.Format;

        if (values.Length < 1)
            return;

        if (values.Length < 2)
        {
            item.args = new[] { values[0].ToString(format) };
            return;
        }

        // The first two values fill "({0}; {1})", and the rest form triples whose missing slots
        // are left blank. For 5 values this gives "({0}; {1})({2}; {3}; {4})"; for 6 values a
        // final "({5}; ; )" is added.
        item.fmt = $"({{0}}; {{1}})";
        var steps = values.Skip(2).ToArray();
        for (var i = 0; i < steps.Length; i += 3)
            item.fmt += $"({{{i + 2}}}{Separator}{(i + 1 >= steps.Length ? "" : "{" + (i + 3).ToString() + "}")}{Separator}{(i + 2 >= steps.Length ? "" : "{" + (i + 4).ToString() + "}")})";

        item.args = values.Select(v => v.ToString(format)).ToArray();
    }

    /// <summary>
    /// Enums become one key ending in "._E" plus the index, bools become Const.Bool.yes or no,
    /// doubles are formatted one by one, and all other types are read as strings.
    /// </summary>
    private static string[] GetParamValues(Param param)
    {
        if (param.Info is EnumInfo)
        {
            return new string[] { $"{param.Id.DeviceId}.{param.Info.Id.ParamId}._E{param.GetValue<int>()}" };
        }

        if (param.Info.Type == typeof(bool))
        {
            return new string[] { "Const.Bool." + (param.GetValue<bool>() ? "yes" : "no") };
        }

        if (param.Info.Type == typeof(double))
        {
            return param.GetValues<double>().Select(d => d.ToString(param.Info.Format)).ToArray();
        }

        return param.GetValues<string>().ToArray();
    }

    /// <summary>
    /// Режим в текстовом представлении
    /// </summary>
    public static string GetConfigText(this IEnumerable<KeyValuePair<InstrumentInfo, IInstrument>> instruments)
    {
        // Unlike GetModeText, this adds no method header and leaves NUL characters in the mode
        // text unchanged.
        var config = new StringBuilder();

        foreach (var i in instruments)
        {
            config.AppendLine($"{i.Key.Name} - {i.Key.Index}");
            config.AppendLine(i.Value.GetModeText);
        }


        return config.ToString();
    }

    /// <summary>
    /// Joins Id and Index with no separator, so Id "X" with Index 2 gives "X2".
    /// </summary>
    private static string ToInstrumentId(this InstrumentInfo info)
    {
        return info.Id + info.Index;
    }

    public static InstrumentMethod? GetMethod(string method)
    {
        return GetMode(method);
    }

    /// <summary>
    /// Reads the Aggregator item as a StartChannelSettings array and clamps startChannel to the
    /// last entry. Without that item, the setter is not called. The method is returned unchanged
    /// either way.
    /// </summary>
    public static InstrumentMethod GetAnalysisTime(this InstrumentMethod method, int startChannel, Action<double> setter)
    {
        if (method.Items.FirstOrDefault(i => i.PluginId == "Aggregator") is not { } aggregatorItem)
            return method;

        var channels = Serializer.DeserializeFromString<StartChannelSettings[]>(aggregatorItem.ModeXml, null)!;
        setter(channels[Math.Min(channels.Length - 1, startChannel)].AnalysisTime);
        return method;
    }

    public static InstrumentMethod GetChannelsSettings(this InstrumentMethod method, int startChannel, Action<string> setter)
    {
        // With no channels, null is returned and the setter is not called; otherwise startChannel
        // is clamped to the last channel.
        if (method.Channels.Count == 0)
            return null!;

        var channels = method.Channels[Math.Min(method.Channels.Count - 1, startChannel)];
        setter(channels);
        return method;
    }
}
