/*
 * Serializes a parameter's values as protocol commands onto a stream. The single-type Write builds
 * the device and parameter identity and picks a data type from the parameter's declared .NET type.
 * It then takes the value for the requested ParamType, wraps it as a single item or as a list, and
 * hands the command to CommandSerializer. The other Write emits one command per defined ParamType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
            var device = new Panel.CommonPM3.Device
            {
                Id = parameter.Id.DeviceId,
                Number = parameter.Id.DeviceNumber
            };
            var param = new Panel.CommonPM3.Param
            {
                Id = parameter.Id.ParamId,
                Type = paramType
            };
            // Strings and any type not listed default to DataString; bool is sent as DataInt.
            var datatype = DataType.DataString;
            if (parameter.Info.Type == typeof (int)) datatype = DataType.DataInt;
            else
                if (parameter.Info.Type == typeof (double)) datatype = DataType.DataFloat;
            else
                if (parameter.Info.Type == typeof(bool)) datatype = DataType.DataInt;
            object value = null;
            // Wrong and Allowable force DataInt whatever the parameter's type; Active always
            // writes the constant 1.
            switch (paramType)
            {
                case ParamType.Measured:
                    value = parameter.Measured;
                    break;
                case ParamType.Assigned:
                case ParamType.ConditionAssigned:
                    value = parameter.Assigned;
                    break;
                case ParamType.Controlled:
                    value = parameter.Controlled;
                    break;
                case ParamType.Wrong:
                    value = parameter.Wrong?1:0;
                    datatype = DataType.DataInt;
                    break;
                case ParamType.Allowable:
                    value = parameter.AllowableValue;
                    datatype = DataType.DataInt;
                    break;
                case ParamType.Active:
                    value = 1;
                    break;
                // Only an undefined enum value throws. Defined values that are not listed leave
                // value null and go on to be written.
                default:
                    if (!Enum.IsDefined(typeof (ParamType), paramType))
                        throw new ArgumentOutOfRangeException("paramType");
                    break;
            }

            // An empty string value writes nothing. A null value is still written, since null
            // fails the string test.
            if (value is string && string.IsNullOrEmpty((string) value)) return;

            // Strings are IEnumerable too, so they are kept as a single Item. Other sequences,
            // such as arrays, go into Items as a list of objects.
            var enumerable = value as IEnumerable;
            var data = enumerable == null || enumerable is string
                ? new Panel.CommonPM3.Data
                {
                    Type = datatype,
                    Item = value
                }
                : new Panel.CommonPM3.Data
                {
                    Type = datatype,
                    Items = ToList(enumerable)
                };

            var cmd = new Panel.CommonPM3.Command
            {
                Data = data,
                Device = device,
                Param = param
            };

            new CommandSerializer().WriteCommand(cmd, stream);
        }

        private static DataType GetDataType(Panel.Common.Param param)
        {
            var datatype = DataType.DataString;
            if (param.Info.Type == typeof(int)) datatype = DataType.DataInt;
            else
                if (param.Info.Type == typeof(double)) datatype = DataType.DataFloat;
            else
                    if (param.Info.Type == typeof(bool)) datatype = DataType.DataInt;
            return datatype;
        }

        /// <summary>
        /// Writes one command per ParamType in the order Enum.GetValues returns them, ascending by
        /// underlying value. Each goes through the single-type Write, so an empty string is skipped
        /// per type.
        /// </summary>
        public static void Write(this Panel.Common.Param parameter, Stream stream)
        {
            foreach (var type in Enum.GetValues(typeof (ParamType)).OfType<ParamType>())
            {
                Write(parameter, type, stream);
            }
        }

        /// <summary>
        /// Boxes each element into a list of objects for the Items field.
        /// </summary>
        private static List<object> ToList(this IEnumerable source)
        {
            return source.Cast<object>().ToList();
        }
    }
}
