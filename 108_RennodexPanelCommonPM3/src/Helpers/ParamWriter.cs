/*
 * Builds protocol commands from panel parameters and writes them through one CommandSerializer.
 * ToCommand chooses the value property by ParamType and the wire type with GetDataType, turning a
 * collection value into a multi-value Data. Write and WriteCommand then pass the command to the
 * serializer and return it. The stream-only Write overload repeats this for each value
 * Enum.GetValues gives for ParamType.
 */
using System;
using System.IO;
using System.Linq;

using CommonPanel = Rennodex.Panel.Common;

namespace Rennodex.Panel.CommonPM3.Helpers
{
    public class ParamWriter
    {
        private readonly CommandSerializer _commandSerializer = new CommandSerializer();

        /// <summary>
        /// Записывает параметр в поток байтов.
        /// </summary>
        /// <param name="parameter">Записываемый параметр.</param>
        /// <param name="paramType">Вариант параметра.</param>
        /// <param name="stream">Поток байт для записи.</param>
        /// <returns>Объект команды, сформированный из записанного параметра.</returns>
        public Command Write(CommonPanel.Param parameter, ParamType paramType, Stream stream)
        {
            return WriteCommand(ToCommand(parameter, paramType), stream);
        }

        /// <summary>
        /// Записывает команду в поток байтов.
        /// </summary>
        /// <param name="command">Записываемая команда.</param>
        /// <param name="stream">Поток байт для записи.</param>
        /// <returns>Записанная команда.</returns>
        public Command WriteCommand(Command command, Stream stream)
        {
            _commandSerializer.WriteCommand(command, stream);
            return command;
        }

        /// <summary>
        /// Создаёт объект команды из записываемого параметра.
        /// </summary>
        /// <param name="parameter">Записываемый параметр.</param>
        /// <param name="paramType">Вариант параметра.</param>
        /// <param name="commandFactory">Функция создания объекта команды (для возможности создания внуков класса).</param>
        /// <returns>Объект команды, сформированный из записываемого параметра.</returns>
        public Command ToCommand(CommonPanel.Param parameter, ParamType paramType, Func<Command> commandFactory = null)
        {
            // Device and param ids are copied as they are, so they must suit the id rules of
            // CommandSerializer.WriteCommand.
            var device = new Device { Id = parameter.Id.DeviceId, Number = parameter.Id.DeviceNumber };
            var param = new Param { Id = parameter.Id.ParamId, Type = paramType };

            // The type is chosen once per parameter and used whichever property below supplies the
            // value.
            var dataType = GetDataType(parameter);
            object value = null;
            switch (paramType)
            {
                case ParamType.Remove:
                    // A remove command always carries the single value 1, written in the
                    // parameter's own data type.
                    value = 1;
                    break;

                case ParamType.Sample:
                    value = parameter.Measured;
                    break;

                // Config and Regime both take Assigned; alias names such as Set or Assigned share
                // these enum values, so they reach the same cases.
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
                    value = parameter.Wrong;
                    break;

                case ParamType.Counter:
                    value = parameter.Counter;
                    break;

                case ParamType.Info:
                    value = parameter.AllowableValue;
                    break;

                default:
                    // Every defined ParamType value has a case above, so this fires only for an
                    // undefined number cast to the enum.
                    throw new ArgumentOutOfRangeException(nameof(paramType));
            }

            var enumerable = value as System.Collections.IEnumerable;
            // A string stays a single value even though it is enumerable. Another collection
            // becomes one value per element, with nulls dropped by OfType; for example, a double
            // array {1, 2} gives two items.
            var data = enumerable == null || value is String ? new Data { Type = dataType, Item = value } :
                new Data { Type = dataType, Items = enumerable.OfType<object>().ToList() };

            // The factory lets callers get a derived Command; its Data, Device and Param are
            // overwritten below anyway.
            var result = commandFactory == null ? new Command() : commandFactory();
            result.Data = data;
            result.Device = device;
            result.Param = param;

            return result;
        }

        /// <summary>
        /// Определяет тип значения параметра из файла протокола
        /// </summary>
        private static DataType GetDataType(CommonPanel.Param param)
        {
            // Тип, описанный в файле протокола, побеждает тип, выведенный из значения.

            var data = DataType.String;
            // A type declared in the protocol description wins; Int32 and Boolean map to
            // IntegerAsString, Double to FloatAsString and Byte to Raw, while any other declared
            // type, Single included, stays String.
            if (param.Info.Type != null)
            {
                if (param.Info.Type == typeof(Int32))
                {
                    data = DataType.IntegerAsString;
                }
                else if (param.Info.Type == typeof(Double))
                {
                    data = DataType.FloatAsString;
                }
                else if (param.Info.Type == typeof(Boolean))
                {
                    data = DataType.IntegerAsString;
                }
                else if (param.Info.Type == typeof(Byte))
                {
                    data = DataType.Raw;
                }
            }
            else
            {
                // With no declared type, the value decides: Measured first, Assigned if Measured
                // is null, and String if both are null.
                object value = param.Measured ?? param.Assigned;
                if (value != null)
                {
                    var enumerable = value as System.Collections.IEnumerable;
                    if (enumerable != null && !(value is string))
                    {
                        // For a collection, its first non-null element decides; an empty
                        // collection leaves the value as the collection itself, which falls
                        // through to String.
                        var first = enumerable.OfType<object>().FirstOrDefault();
                        if (first != null)
                        {
                            value = first;
                        }
                    }
                    if (value is Byte)
                    {
                        data = DataType.Raw;
                    }
                    else if (value is Int32 || value is Int16 || value is Int64 || value is UInt16 || value is UInt32 || value is UInt64 || value is Boolean)
                    {
                        // Booleans go out as integers; WriteValue turns true into "1".
                        data = DataType.IntegerAsString;
                    }
                    else if (value is Single || value is Double)
                    {
                        data = DataType.FloatAsString;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Записывает все варианты параметра в поток байтов.
        /// </summary>
        /// <param name="parameter">Записываемый параметр.</param>
        /// <param name="stream">Поток байт для записи.</param>
        public void Write(CommonPanel.Param parameter, Stream stream)
        {
            // Each ParamType value is written in turn, Remove included, so the stream also
            // receives a remove command for the parameter.
            foreach (var type in Enum.GetValues(typeof(ParamType)).OfType<ParamType>())
            {
                Write(parameter, type, stream);
            }
        }
    }
}
