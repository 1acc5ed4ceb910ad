/*
 * Runs a formula as real C# compiled in memory. GetCode wraps the expression in a static GetValue
 * method of ServiceOperations.FunctionCompiler, declaring each variable as a local first, and
 * ExecuteFunction compiles it with CSharpCodeProvider and invokes it by reflection. Assemblies
 * added through AddUsings sit in a static list shared by all calls and become both references and
 * using directives, so they must be added before the formulas that need them.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace Rennodex.Panel.SvcOps.Helpers
{
    /// <summary>
    /// Pairs are equal when their keys match ordinally, whatever their values, so Distinct keeps
    /// the first pair for each name; null and empty keys hash to 0.
    /// </summary>
    internal class VarComparer : IEqualityComparer<KeyValuePair<string, double>>
    {
        public bool Equals(KeyValuePair<string, double> x, KeyValuePair<string, double> y)
        {
            return string.Equals(x.Key, y.Key);
        }

        public int GetHashCode(KeyValuePair<string, double> obj)
        {
            if (string.IsNullOrEmpty(obj.Key))
            {
                return 0;
            }

            return obj.Key.GetHashCode();
        }
    }

    public class FunctionExecutor
    {
        private static readonly List<Assembly> Usings = new List<Assembly>();

        public static object ExecuteFunction(string function, IEnumerable<KeyValuePair<string, double>> variables)
        {
            var sourceCode = GetCode(function, variables);

            var provider = new CSharpCodeProvider();
            var parameters = new CompilerParameters { GenerateInMemory = true };

            foreach (var assembly in Usings)
            {
                parameters.ReferencedAssemblies.Add(assembly.Location);
            }

            var results = provider.CompileAssemblyFromSource(parameters, sourceCode);

            var type = results.CompiledAssembly.GetType("ServiceOperations.FunctionCompiler");
            var method = type.GetMethod("GetValue");

            // Static call with no arguments; the boxed result has whatever type the expression
            // produces.
            return method.Invoke(null, null);
        }

        private static string GetCode(string userFunction, IEnumerable<KeyValuePair<string, double>> variables)
        {
            var builder = new StringBuilder();

            builder.AppendLine("using System;");

            foreach (var assembly in Usings)
            {
                builder.AppendLine($"using {assembly.GetName().Name};");
            }

            builder.AppendLine("namespace ServiceOperations");
            builder.AppendLine("{");
            builder.AppendLine("public class FunctionCompiler");
            builder.AppendLine("{");
            builder.AppendLine("public static object GetValue()");
            builder.AppendLine("{");

            if (variables != null)
            {
                variables = variables.Distinct(new VarComparer());
                foreach (var variable in variables)
                {
                    // Invariant culture keeps '.' as the decimal point, so ("k", 1.5) emits 'var k
                    // = 1.5;'.
                    builder.AppendLine($"var {variable.Key} = {variable.Value.ToString(CultureInfo.InvariantCulture)};");
                }
            }

            // The text follows return, so it must be one C# expression that may use the locals
            // above.
            builder.AppendLine($"return {userFunction};");
            builder.AppendLine("}");
            builder.AppendLine("}");
            builder.AppendLine("}");

            return builder.ToString();
        }

        public static void AddUsings(params Assembly[] usings)
        {
            foreach (var assembly in usings)
            {
                Usings.Add(assembly);
            }
        }
    }
}
