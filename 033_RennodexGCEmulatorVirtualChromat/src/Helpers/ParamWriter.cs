/*
 * Turns one parameter into a PM3 command and writes it to a stream. The command carries the device
 * id and number, and the parameter id with the requested ParamType. Its data value is chosen per
 * ParamType, and its data type comes from the parameter's declared type unless the ParamType fixes
 * it. Collections other than strings go out as an item list, and everything else as a single item.
 * The overload without a ParamType writes one command for each ParamType in turn.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.CommonPM3;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public static class ParamWriter
    {
        public static void Write(this Panel.Common.Param parameter, ParamType paramType, Stream stream)
        {
            var device = new Panel.CommonPM3.Device {Id = parameter.Id.DeviceId, Number = parameter.Id.DeviceNumber};
            var param = new Panel.CommonPM3.Param {Id = parameter.Id.ParamId, Type = paramType};
            var dataType = DataType.String;
            // bool is sent as Integer. Unknown types, and params with no description (N1Ack, N1CF), fall back to String.
            var type = parameter.Info?.Type;
            if (type == typeof (int)) dataType = DataType.Integer;
            else if (type == typeof(double) || type == typeof(float)) dataType = DataType.FloatAsString;
            else if (type == typeof(bool)) dataType = DataType.Integer;
            object value = null;
            switch (paramType)
            {
                case ParamType.Sample:
                    value = parameter.Measured;
                    break;
                case ParamType.Config:
                    value = parameter.Assigned;
                    break;
                case ParamType.Regime:
                    value = parameter.Assigned;
                    break;
                case ParamType.Target:
                    value = parameter.Controlled;
                    break;
                case ParamType.Warning:
                    // The Wrong flag is sent as 1 or 0.
                    value = parameter.Wrong ? 1 : 0;
                    dataType = DataType.Integer;
                    break;
                case ParamType.Counter:
                    value = parameter.Counter;
                    dataType = DataType.Integer;
                    break;
                case ParamType.Info:
                    value = parameter.AllowableValue;
                    dataType = DataType.Integer;
                    break;
                case ParamType.Remove:
                    // Remove sends the constant 1, with the data type taken from the declared
                    // type.
                    value = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("paramType");
            }
            // An empty string writes nothing, while a null value still writes a command with a
            // null item.
            if (value is string && string.IsNullOrEmpty((string) value)) return;
            var enumerable = value as IEnumerable;
            // Strings are IEnumerable of char, so they are excluded here; an int array such as {1,
            // 2} goes out as the items 1 and 2.
            var data = enumerable != null && !(enumerable is string)
                ? new Data {Type = dataType, Items = enumerable.ToList()}
                : new Data {Type = dataType, Item = value};
            var command = new Command {Data = data, Device = device, Param = param};
            var serializer = new CommandSerializer();
            serializer.WriteCommand(command, stream);
        }

        private static DataType GetDataType(Panel.Common.Param param)
        {
            var dataType = DataType.String;
            if (param.Info.Type == typeof(int)) dataType = DataType.Integer;
            else if (param.Info.Type == typeof(double)) dataType = DataType.FloatAsString;
            else if (param.Info.Type == typeof(bool)) dataType = DataType.Integer;
            return dataType;
        }

        public static void Write(this Panel.Common.Param parameter, Stream stream)
        {
            // Enum.GetValues returns the members sorted by underlying value, which sets the order
            // of the commands in the stream.
            foreach (var paramType in Enum.GetValues(typeof(ParamType)).OfType<ParamType>())
            {
                parameter.Write(paramType, stream);
            }
        }

        /// <summary>
        /// Boxes each element of a non-generic sequence into a List of object for Data.Items.
        /// </summary>
        private static System.Collections.Generic.List<object> ToList(this IEnumerable source)
        {
            return Enumerable.ToList(source.Cast<object>());
        }
    }
}
