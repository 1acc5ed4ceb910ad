/*
 * Turns a set of .NET types into generated text definitions by writing each through a TsEnum or
 * TsClass module, emitting each referenced type before the type that uses it. The static
 * GeneratedTypes list is shared by the recursive GeneratePart calls and is reset at the start of
 * each Generate call, so each call's output holds each type at most once. GenerateProxies gathers
 * proxy types and passes them through Generate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel3.Helpers;

public static class CodeGenerator
{
    private static readonly Type[] RejectedTypes = new[]
    {
        typeof(double), typeof(object), typeof(string), typeof(MethodBase),
        typeof(Exception), typeof(AggregateException), typeof(System.Threading.Tasks.Task)
    };
    
    private static readonly List<Type> GeneratedTypes = new List<Type>();
    private static Type[] _types = null;

    /// <summary>
    /// Static classes compile as abstract and sealed, so they are rejected along with every entry
    /// in RejectedTypes.
    /// </summary>
    private static bool TypeFilter(this Type type)
    {
        if (type.IsAbstract && type.IsSealed)
            return false;
        return !RejectedTypes.Contains(type);
    }

    private static string GeneratePart(Type source)
    {
        if (!TypeFilter(source))
            return null;

        TsModule module = source.IsEnum ?
            new TsEnum(source) :
            new TsClass(source);

        var sb = new StringBuilder();

        // A repeat returns an empty string rather than null; Generate skips both. Marking the type
        // before Write stops the recursion when a type refers to itself or to a cycle.
        if (GeneratedTypes.Contains(source))
            return "";
        GeneratedTypes.Add(source);

        // Each referenced type not yet emitted is generated now and inserted at position 0, so its
        // definition precedes the type that uses it.
        module.Write(sb, t =>
        {
            if (!GeneratedTypes.Contains(t))
                sb.Insert(0, GeneratePart(t));
        });

        return sb.ToString();
    }

    public static string Generate(params Type[] source)
    {
        GeneratedTypes.Clear();

        var sb = new StringBuilder();

        foreach (var type in source)
        {
            // A type that throws is skipped silently, but any types marked in GeneratedTypes
            // before the throw stay marked.
            try
            {
                string result = GeneratePart(type);
                if (string.IsNullOrEmpty(result))
                    continue;
                sb.AppendLine(result);
            }
            catch (Exception)
            {
            }
        }

        return sb.ToString();
    }

    public static string GenerateProxies(params Type[] source)
    {
        var types = TypesCollector.GetTypes<object>()
            .OrderBy(t => t.BaseType != typeof(object))
            .Where(t => (t.Name.Contains("Proxy") && !t.Name.Contains("ProxyFormatter") && !t.Name.Contains("TcpProxy") && !t.Name.Contains("FramedProxy")) ||
                t.GetCustomAttributes(true).Any(a => a.GetType() == typeof(ProxyAttribute)))
            .ToArray();

        // Caller-supplied types go first; any that the search also found come back as an empty
        // string and are skipped.
        types = source.Concat(types).ToArray();

        return Generate(types);
    }

    public static Type[] GetTypes()
    {
        // Cached after the first call; the exact name check excludes only "TcpProxy".
        if (_types != null)
            return _types;
        var assembly = Assembly.GetAssembly(typeof(CodeGenerator));
        return _types = assembly.GetTypes()
            .Where(t => t.Name.Contains("Proxy") && t.Name != "TcpProxy")
            .ToArray();
    }
}
