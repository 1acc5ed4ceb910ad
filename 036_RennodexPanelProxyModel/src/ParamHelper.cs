/*
 * Converts between the domain Common.Param and the flat ParamProxy. The to-proxy path copies
 * identity, metadata, values and ranges, converting values to the parameter's declared type
 * through ChangeType, and builds a DeviceProxy from a ChromatographDevice tag. Instrument fields
 * are added only when the owner's tag is an InstrumentInfo. The reverse path writes back only the
 * assigned value. The get-value methods read any proxy value as one or many typed results, turning
 * failed conversions into defaults.
 */
using System;
using Rennodex.Panel.Instrument.Aggregator;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Rennodex.Panel.ProxyModel;

public static class ParamHelper
{
#region To-proxy

    public static ParamProxy ToParamProxy(this Common.Param param)
    {
        ParamProxy target = new();
        param.CopyToParamProxy(target);
        return target;
    }

    public static void CopyToParamProxy(this Common.Param source, ParamProxy target)
    {
        var device = source.Tag as ChromatographDevice;
        target.Id = source.Id.ParamId;
        target.InfoId = source.Info.Id.ParamId;
        target.DeviceId = source.Id.DeviceId;
        // A name-qualified device is identified by its camel-cased name and its index, so the name
        // "column oven" gives "ColumnOven"; otherwise the device id and number are reused.
        target.DeviceSubId = device?.IsNameQualified == true ? ToCamelCase(device.Name) : source.Id.DeviceId;
        target.DeviceSubNumber = device?.IsNameQualified == true ? device.Index : source.Id.DeviceNumber;
        target.DeviceNumber = source.Id.DeviceNumber;
        target.Name = source.Info.Name;
        target.Group = source.Info.Group;
        target.DeviceName = source.Info.Device.Name;
        target.Measured = source.Measured.ChangeType(source.Info.Type);
        target.Assigned = source.Assigned.ChangeType(source.Info.Type);
        target.Controlled = source.Controlled.ChangeType(source.Info.Type);
        target.AllowableValue = source.AllowableValue;
        target.Wrong = source.Wrong;
        var enumInfo = source.Info as Common.EnumInfo;
        var progInfo = source.Info as Common.ProgInfo;
        var rangeInfo = source.Info as Common.RangeInfo;
        target.ProgNames = progInfo?.Names.ToArray();
        target.EnumNames = enumInfo?.Names.ToArray();
        if (progInfo != null)
        {
            if (progInfo.Range != null) target.Range = new RangeProxy {Min = progInfo.Range.Minimum, Max = progInfo.Range.Maximum};
            if (progInfo.Range1 != null) target.Range1 = new RangeProxy {Min = progInfo.Range1.Minimum, Max = progInfo.Range1.Maximum};
            if (progInfo.Range2 != null) target.Range2 = new RangeProxy {Min = progInfo.Range2.Minimum, Max = progInfo.Range2.Maximum};
        }

        target.OrderNumber = source.Info.OrderNumber;
        target.Comment = source.Comment;
        target.ParamCategory = (int) source.Info.Category;
        target.DeviceCategory = (int) source.Info.Device.Category;
        // A RangeInfo replaces any Range set above, with its bounds converted to double.
        if (rangeInfo != null)
        {
            target.Range = new RangeProxy();
            target.Range.Min = Convert.ToDouble(rangeInfo.Minimum);
            target.Range.Max = Convert.ToDouble(rangeInfo.Maximum);
        }

        target.Type = source.Info.Type?.ToString() ?? "";
        target.Device = source.ToDeviceProxy();

        // Without an InstrumentInfo owner tag the copy stops here, so the instrument fields,
        // Format and IsConnected keep whatever the target already held; otherwise DeviceName is
        // replaced by the device proxy's name.
        if ((source.Owner?.Tag is not InstrumentInfo instrument)) return;
        target.InstrumentId = instrument.Id;
        target.InstrumentIndex = instrument.Index;
        target.InstrumentName = instrument.Name;
        target.DeviceName = target.Device.Name;
        target.PluginId = instrument.PluginId;
        target.Format = source.Info.Format;
        target.IsConnected = source.Owner?.IsConnected ?? false;
    }

    public static Common.Param CopyToParam(this ParamProxy source, Common.Param target)
    {
        // Only Assigned is written back. A JsonElement, as left by deserializing an object-typed
        // property, is first reduced to a string or string array, then converted to the info type,
        // or to string when that type is null.
        if (source.Assigned is JsonElement je)
        {
            target.Assigned = JsonElementToValueConverter.GetValue(je)
                .ChangeType(target.Info.Type ?? typeof(string));
            return target;
        }

        target.Assigned = source.Assigned.ChangeType(target.Info.Type);
        return target;
    }

    /// <summary>
    /// Splits on underscores, spaces and hyphens, dropping empty pieces, and upper-cases each
    /// piece's first letter, so "column_oven-2" becomes "ColumnOven2".
    /// </summary>
    public static string ToCamelCase(this string str)
    {
        // Split the string into words
        var words = str.Split(new[] {"_", " ", "-"}, StringSplitOptions.RemoveEmptyEntries);

        // Capitalize the first letter of each word
        words = words.Select(word => char.ToUpper(word[0]) + word.Substring(1)).ToArray();

        // Join the words back together
        return string.Join(string.Empty, words);
    }

    /// <summary>
    /// Returns the source unchanged when either argument is null or any conversion throws.
    /// Non-string sequences become object arrays converted element by element with the invariant
    /// culture, so {"1","2"} to int gives {1,2}, but one bad element returns the whole original
    /// sequence.
    /// </summary>
    private static object ChangeType<T>(this T source, Type targetType)
    {
        try
        {
            if (targetType == null || source == null) return source;

            if (source is IEnumerable e && source is not string)
                return e.OfType<object>().Select(x => Convert.ChangeType(x, targetType, CultureInfo.InvariantCulture)).ToArray();
            return Convert.ChangeType(source, targetType, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return source;
        }
    }

    private static DeviceProxy ToDeviceProxy(this Common.Param source)
    {
        DeviceProxy result = new();
        // A tag that is not a ChromatographDevice yields a proxy holding only default values.
        if (source.Tag is not ChromatographDevice device) return result;
        result.Id = source.Id.DeviceId;
        result.SubId = device.IsNameQualified ? device.Name.ToCamelCase() : source.Id.DeviceId;
        result.Number = source.Id.DeviceNumber;
        result.Name = device.Name;
        result.Comment = device.Comment;
        result.IsOutOfNorm = device.IsOutOfNorm;
        result.IsNotConnected = device.IsNotConnected;
        return result;
    }

#endregion

#region Get value

    /// <summary>
    /// The getter picks which proxy value to read, such as p =&gt; p.Measured. Null gives an empty
    /// list, a non-string sequence gives one result per element, and anything else gives a single
    /// result. Conversion of sequence elements is deferred until enumeration.
    /// </summary>
    public static IEnumerable<T> GetValues<T>(this ParamProxy param, Func<ParamProxy, object> valueGetter)
    {
        object value = valueGetter(param);
        if (value == null) return new List<T>();
        if (value is IEnumerable enumerable and not string)
        {
            var values = enumerable.OfType<object>().ToArray();
            return values.Select(GetValue<T>);
        }

        return new List<T>() {GetValue<T>(value)};
    }

    public static T GetValue<T>(this ParamProxy param, Func<ParamProxy, object> valueGetter)
    {
        // First converted result, or default(T) when the value is null or an empty sequence.
        return param.GetValues<T>(valueGetter).FirstOrDefault();
    }

    /// <summary>
    /// Any conversion failure yields default(T), so "abc" read as double gives 0.
    /// </summary>
    private static T GetValue<T>(object source)
    {
        try
        {
            return (T) Convert.ChangeType(source, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
        }

        return default;
    }

#endregion
}
