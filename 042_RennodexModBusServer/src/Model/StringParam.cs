/*
 * Abstract string register parameter whose size is set in characters, with a register length of
 * half that size. Value is padded with NUL characters or cut to StringLength in the constructor
 * and whenever StringLength changes. The getter handed to the stream wrapper on Serialize does the
 * same, while its setter stores whatever text comes back.
 */
using System;
using System.Linq;
using Rennodex.ModBusServer.Helpers;

namespace Rennodex.ModBusServer.Model
{
    /// <summary>
    /// Строковый параметр
    /// </summary>
    [Serializable]
    public abstract class StringParam : ModBusParam
    {
        #region ValueProperty

        public const string ValuePropertyName = "Value";

        private string _value;

        #endregion
        #region Константы

        /// <summary>
        /// A fresh parameter holds 50 characters, which is 25 registers.
        /// </summary>
        private const ushort InitialLength = 50;

        /// <summary>
        /// Минимальная длина строки
        /// </summary>
        private const ushort MinLength = 2;

        #endregion

        #region Поля

        private ushort _stringLength = InitialLength;

        #endregion

        #region Конструктор

        protected StringParam()
        {
            // Value is still null here, so it becomes 50 NUL characters.
            Value = CorrectString(Value, StringLength);
        }

        #endregion

        #region Открытые свойства

        public ushort StringLength
        {
            get { return _stringLength; }
            // Requests below the minimum are raised, so 0 or 1 becomes 2.
            set
            {
                //Длина строки не может быть меньше двух
                var newValue = Math.Max(value, MinLength);

                //Корректируем размер строки
                Value = CorrectString(Value, newValue);

                // Also raises Length and Address notifications, which RegistersSet listens for to
                // recheck address overlaps.
                SetProperty(ref _stringLength, newValue, nameof(StringLength), nameof(Length), nameof(Address));
            }
        }

        //Длина параметра в стеке modbus (регистры) подсчитывается из размера строки
        public override ushort Length
        {
            // Integer halving: 50 gives 25 registers, and an odd 51 also gives 25.
            get { return (ushort)(StringLength / 2); }
        }

        public override byte Serialize(StreamWrapper wrapper)
        {
            // Always reports success.
            const int err = 0;

            //Сериализуем в строку
            wrapper.AsString(() => CorrectString(Value, StringLength), s => Value = s, StringLength);
            //Отдаем ошибку
            return err;
        }

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Корректировка строки под размер параметра
        /// </summary>
        /// <param name="source">Исходная строка</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        private static string CorrectString(string source, int length)
        {
            var result = source ?? string.Empty;
            // Example: "abcdef" with length 4 becomes "abcd", and "ab" with length 4 becomes "ab"
            // plus two NUL characters.
            if (length < result.Length)
            {
                result = new string(result.Take(length).ToArray());
            }
            result += new string(Enumerable.Repeat('\0', length - result.Length).ToArray());
            return result;
        }

        #endregion

        #region Переопределенные методы

        public string Value
        {
            get { return _value; }
            set
            {
                // Stored as given; padding and trimming happen only through the paths that call
                // CorrectString.
                SetProperty(ref _value, value, ValuePropertyName);
            }
        }

        public override string ToString()
        {
            return "String parameter";
        }

        #endregion
    }
}
