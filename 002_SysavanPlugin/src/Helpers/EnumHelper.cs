using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SysavanPlugin.Helpers
{
    /// <summary>
    /// Класс-помощник в привязке значений из перечислений.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Расширение возвращает описание из перечислений, которым они помечены атрибутом Description
        /// </summary>
        public static string Description(this Enum value)
        {
            // Returns an empty string for members without a Description. GetField returns null for
            // a value that is not a named member, such as combined flags, which makes this line
            // throw.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Any() ? (attributes.First() as DescriptionAttribute).Description : string.Empty;
        }

        /// <summary>
        /// Получает значения и описание перечислений.
        /// </summary>
        /// <param name="t">Тип перечисления.</param>
        public static IEnumerable<KeyValuePair<object, string>> GetAllValuesAndDescriptions(Type t)
        {
            if (!t.IsEnum)
            {
                throw new ArgumentException($"{nameof(t)} должен быть типа enum");
            }

            // ToList evaluates eagerly, so the descriptions are read once and not on every
            // enumeration of the result.
            return Enum.GetValues(t)
                            .Cast<Enum>()
                            .Select(e => new KeyValuePair<object, string>(e, e.Description()))
                            .ToList();
        }
    }
}
