/*
 * Parses the TypeScriptCode resource once, in the static constructor, into a map from each header
 * line to the block below it, and returns that block by a type's Name. A line that does not start
 * with a space opens a new entry, and the indented or blank lines after it join that entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Analytic4.Model.CodeGenerator
{
    public static class FunctionBuilder
    {
        private static Dictionary<string, string[]> _dicFunction;

        static FunctionBuilder()
        {
            _dicFunction = new Dictionary<string, string[]>();

            var lines = Properties.Resources.TypeScriptCode.Split('\n').Select(a => Utils.ReplaceEx(a.TrimEnd('\r', ' '), "\t", "  ")).ToArray();

            string nameClass = null;

            var values = new List<string>();

            foreach (var line in lines)
            {

                // Example: lines Foo, "  a()", an empty line and Bar give Foo the lines "  a()"
                // and the empty line, and give Bar an empty array.
                if (nameClass != null && (line.StartsWith(" ") || string.IsNullOrWhiteSpace(line)))
                {
                    values.Add(line);
                    continue;
                }

                TryAddToDic(nameClass, values);

                nameClass = line;

                values = new List<string>();
            }

            TryAddToDic(nameClass, values);
        }

        private static void TryAddToDic(string key, IEnumerable<string> values)
        {
            if (key == null)
            {
                return;
            }

            // Assigning through the indexer means a repeated header keeps only its last block.
            _dicFunction[key] = values.ToArray();
        }

        public static string[] GetClassFunctions(Type type)
        {
            string[] value;

            _dicFunction.TryGetValue(type.Name, out value);

            // Null when no header equals type.Name exactly; the namespace is not part of the key.
            return value;
        }


    }
}
