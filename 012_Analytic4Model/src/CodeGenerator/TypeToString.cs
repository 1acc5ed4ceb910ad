/*
 * Converts a reflected property into a TypeScript-style type string and maps interfaces to
 * concrete types for construction. The static constructor fills two lookup tables once: CLR short
 * type names to script names, and IA4PeakRetention to A4PeakRetention. ConvertTs reads the
 * property's ScriptTypeAttr, array-ness and NullAttr, picks a base name, unwraps Nullable`1 from
 * the full type name, and translates the name through the table. It then appends [] and then |
 * null. Names missing from the table pass through unchanged, so A4Extra stays A4Extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Analytic4.Model.CodeGenerator
{
    public static class TypeToString
    {
        private const string ArrayLabel = "[]";
        private const string stringType = "string";
        /// <summary>
        /// Maps a CLR short type name to a script type name. The lookup is exact and
        /// case-sensitive, and on a miss the name is used as it is.
        /// </summary>
        private static Dictionary<string, string> _tsDic;
        /// <summary>
        /// Maps an interface to the concrete type that GetTypeForConstructor returns; the static
        /// constructor fills in its one pair.
        /// </summary>
        private static Dictionary<Type, Type> _interfacesDic;

        static TypeToString()
        {
            _tsDic = new Dictionary<string, string>();
            _interfacesDic = new Dictionary<Type, Type>();

            AddTs("Int32", "number");
            AddTs("UInt32", "number");
            AddTs("String", stringType);
            AddTs("Double", "number");
            AddTs("Boolean", "boolean");
            AddTs("Object", "any");
            // ConvertTs strips [] from the name before lookup when info is an array, so this entry
            // matches only when info is not an array but the type passed in is string[].
            AddTs("String[]", "string[]");

            AddInterfaces(typeof(IA4PeakRetention), typeof(A4PeakRetention));
        }

        /// <summary>
        /// Returns the registered concrete type for an interface, or the type itself when none is
        /// registered; for example, IA4PeakRetention gives A4PeakRetention and A4Extra gives
        /// A4Extra.
        /// </summary>
        public static Type GetTypeForConstructor(Type type)
        {
            Type res;
            if (_interfacesDic.TryGetValue(type, out res))
            {
                return res;
            }
            return type;
        }

        private static void AddInterfaces(Type type1, Type type2)
        {
            _interfacesDic[type1] = type2;
        }

        private static void AddTs(string key, string value)
        {
            _tsDic[key] = value;
        }

        public static bool IsArray(PropertyInfo info)
        {
            // Checks the CLR short name, so int[] (Int32[]) counts as an array but List<int>
            // (List`1) does not.
            return info.PropertyType.Name.EndsWith(ArrayLabel);
        }

        public static string ConvertTs(PropertyInfo info, bool addArrayBraсketsIfNeeded = true, bool addNull = true)
        {
            return ConvertTs(info.PropertyType, info, addArrayBraсketsIfNeeded, addNull);
        }

        /// <summary>
        /// Array and null flags come from info, but the name comes from type, so type may differ
        /// from info.PropertyType. For example, a double? array marked NullAttr gives "number[] |
        /// null".
        /// </summary>
        public static string ConvertTs(Type type, PropertyInfo info, bool addArrayBraсketsIfNeeded = true, bool addNull = true)
        {
            var isArray = IsArray(info);
            var scriptType = GetScriptType(info);
            // Passing addNull as false suppresses the null union even on a property marked
            // NullAttr.
            var isNullProperty = addNull && IsNullProperty(info);
            var name = type.Name;
            // A ScriptTypeAttr replaces the CLR name with the enum member name, so a string tagged
            // ResponseType becomes ResponseType. The [] suffix is stripped from an array name only
            // when there is no such attribute.
            if (scriptType != null)
            {
                name = scriptType.Value.ToString();
            }
            else if (isArray)
            {
                name = name.Substring(0, name.Length - ArrayLabel.Length);
            }

            // The short name of Nullable<T> is Nullable`1, so the inner type is cut from the full
            // name. For double?, the full name holds [System.Double, ...], the cut gives Double,
            // and the table maps that to number.
            if (name == "Nullable`1")
            {
                var index = type.FullName.IndexOf("[System.");
                // If the full name has no [System., as for a nullable of a type outside System,
                // the inner name cannot be read and an exception naming the type is thrown.
                if (index > 0)
                {
                    name = type.FullName.Substring(index + "[System.".Length, type.FullName.IndexOf(',', index) - index - "[System.".Length);
                }
                else
                {
                    throw  new Exception($"Не могу перевести тип {type.FullName}");
                }
            }
            string res;
            // Unmapped names pass through, so Int64, class names such as A4Concentration and
            // script type names such as ResponseType are emitted unchanged.
            if (!_tsDic.TryGetValue(name, out res))
            {
                res = name;
            }

            // The null union goes outside the brackets, so the result reads "T[] | null".
            if (isArray && addArrayBraсketsIfNeeded)
            {
                res = res + ArrayLabel;
            }

            if (isNullProperty)
            {
                res = $"{res} | null";
            }

            return res;
        }

        public static ScriptTypes? GetScriptType(PropertyInfo info)
        {
            // Returns null when the property has no ScriptTypeAttr, and ConvertTs then falls back
            // to the CLR name.
            var type = info.GetCustomAttributes(true)
                .Where(a => a is ScriptTypeAttr)
                .Cast<ScriptTypeAttr>()
                .FirstOrDefault();
            if (type != null)
            {
                return type.Type;
            }

            return null;
        }

        public static bool IsNullProperty(PropertyInfo info)
        {
            // Only the presence of NullAttr matters here; NotNullAttr is not read, so an unmarked
            // property gets no null union.
            var type = info.GetCustomAttributes(true)
                .FirstOrDefault(a => a is NullAttr);
            if (type != null)
            {
                return true;
            }

            return false;
        }
    }
}
