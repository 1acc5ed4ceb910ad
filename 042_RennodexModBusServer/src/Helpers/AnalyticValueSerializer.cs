/*
 * Converts an analytic value into ModBus registers through a StreamWrapper, choosing the encoding
 * from AnalyticParamValueType. GetLength gives the register count for each type, and GetFieldNames
 * names the sub-fields of a type that spans several values, so both must stay in step with the
 * branches of Serialize. Serialize first turns a DateTime input into an OLE Automation double and
 * rejects text for numeric types with code 51. It logs any exception and returns 0 instead of
 * throwing.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.ModBusServer.Model.Analytic.Property;

namespace Rennodex.ModBusServer.Helpers;

public static class AnalyticValueSerializer
{
    public const int MaxStringLength = 30;
    /// <summary>
    /// Unknown enum values throw here, unlike in Serialize. DateTime takes 6 because Serialize
    /// writes it as six UInt16 fields. String takes 15, half of MaxStringLength.
    /// </summary>
    public static ushort GetLength(AnalyticParamValueType valueType)
    {
        switch (valueType)
        {
            case AnalyticParamValueType.Short:
            case AnalyticParamValueType.UShort:
                return 1;
            case AnalyticParamValueType.Int:
            case AnalyticParamValueType.UInt:
            case AnalyticParamValueType.Float:
            case AnalyticParamValueType.FloatInverse:
                return 2;
            case AnalyticParamValueType.Double:
            case AnalyticParamValueType.DoubleInverse:
                return 4;
            case AnalyticParamValueType.String:
                return 15;
            case AnalyticParamValueType.DateTime:
                return 6;
            default:
                throw new ArgumentOutOfRangeException(nameof(valueType), valueType, null);
        }
    }

    /// <summary>
    /// The names follow the order of the six UInt16 writes in the DateTime branch of Serialize;
    /// every other type yields null.
    /// </summary>
    public static string[]? GetFieldNames(AnalyticParamValueType valueType)
    {
        switch (valueType)
        {
            case AnalyticParamValueType.DateTime:
                return new[] {"Year", "Month", "Day", "Hour", "Minute", "Second"};
            default:
                return null;
        }
    }
    /// <summary>
    /// Returns 0 on success and also when an exception was logged. It returns 51 only for string
    /// input to a type other than String or DateTime, or for a date string that does not parse.
    /// </summary>
    public static byte Serialize(object owner, StreamWrapper wrapper, AnalyticParamValueType valueType, object value,
        Action<object> setValue)
    {
        try
        {
            // Converting first lets the DateTime branch rebuild the date with FromOADate, while
            // the numeric types receive the date as its OLE Automation double.
            if (value is DateTime dd)
                value = dd.ToOADate();
            if (value is string && valueType != AnalyticParamValueType.String && valueType != AnalyticParamValueType.DateTime)
            {
                return 51;
            }
            switch (valueType)
            {
                case AnalyticParamValueType.Short:
                    
                    wrapper.AsInt16(() => (short) Convert.ToInt32(value), s => setValue(s));
                    break;
                case AnalyticParamValueType.UShort:
                    wrapper.AsUInt16(() => (ushort) Convert.ToInt32(value, new ZeroFormatProvider()), s => setValue(s));
                    break;
                case AnalyticParamValueType.Float:
                    wrapper.AsSingle(() => Convert.ToSingle(value), f => setValue(f), false);
                    break;
                case AnalyticParamValueType.FloatInverse:
                    wrapper.AsSingle(() => Convert.ToSingle(value), f => setValue(f), true);
                    break;
                case AnalyticParamValueType.Double:
                    wrapper.AsDouble(() => Convert.ToDouble(value), d => setValue(d), false);
                    break;
                case AnalyticParamValueType.DoubleInverse:
                    wrapper.AsDouble(() => Convert.ToDouble(value), d => setValue(d), true);
                    break;
                case AnalyticParamValueType.Int:
                    wrapper.AsInt32(() => Convert.ToInt32(value), vi => setValue(vi));
                    break;
                case AnalyticParamValueType.UInt:
                    // The explicit unchecked cast wraps negative input instead of throwing, so -1
                    // becomes 4294967295. A value outside the Int64 range still throws from
                    // Convert and ends in the catch.
                    wrapper.AsUInt32(() => unchecked((uint) Convert.ToInt64(value)), vi => setValue(vi));
                    break;
                case AnalyticParamValueType.String:
                    // A value that is not a string reaches the wrapper as null because of the as
                    // cast.
                    wrapper.AsString(() => value as string, vi => setValue(vi), MaxStringLength);
                    break;
                case AnalyticParamValueType.DateTime:
                    var dateValue = default(DateTime);
                    // Text is parsed with the current culture. Any other value is read as an OLE
                    // Automation date, which covers a DateTime input converted above.
                    if (value is string dts)
                    {
                        if(!DateTime.TryParse(dts,out dateValue))
                            return 51;
                    }
                    else
                    {
                        dateValue = DateTime.FromOADate(Convert.ToDouble(value));
                    }
                    // The read-back actions are empty, so nothing from these six writes reaches
                    // setValue.
                    wrapper.AsUInt16(() => (ushort) dateValue.Year, _ => { });
                    wrapper.AsUInt16(() => (ushort) dateValue.Month, _ => { });
                    wrapper.AsUInt16(() => (ushort) dateValue.Day, _ => { });
                    wrapper.AsUInt16(() => (ushort) dateValue.Hour, _ => { });
                    wrapper.AsUInt16(() => (ushort) dateValue.Minute, _ => { });
                    wrapper.AsUInt16(() => (ushort) dateValue.Second, _ => { });
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, null);
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged against owner and then reported as 0, the same code as
            // success. This includes the ArgumentOutOfRangeException from the default branch.
            EventsLogger.Error(owner, ex, "{25690381-BC82-44C6-B94F-96BC472C7C97}");
        }

        return 0;
    }
}

/// <summary>
/// GetFormat returns a boxed 0 for every requested format type. The provider is passed only to the
/// UShort conversion.
/// </summary>
class ZeroFormatProvider:IFormatProvider
{
    public object GetFormat(Type? formatType)
    {
        return 0;
    }
}
