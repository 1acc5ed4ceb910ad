/*
 * Builds TypeScript model source from .NET types by reflection. A TsClass collects its type's own
 * browsable properties and public fields as TsProperty children, then writes an "export class",
 * adding "extends" for proxy base classes. TsEnum writes an "export enum" with numeric values.
 * Each module writes into a shared StringBuilder and reports every class, enum, element type and
 * base type it refers to through the insertType callback, so the caller can emit those types as
 * well. TsProperty maps CLR types to TypeScript type names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers;

/// <summary>Marks types for which TypeScript models are generated</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum)]
public class GenerateAttribute : Attribute
{
    public GenerateAttribute()
    {
    }
}

internal class TsBuilder
{
    public TsBuilder()
    {
    }
}

internal abstract class TsModule
{
    /// <summary>
    /// Header line written before each enum and class, with the type's summary in place of {0}.
    /// </summary>
    public const string Splitter = "// {0} ---------------------------------------------------------------";

    /// <summary>
    /// Child modules; only TsClass adds to it, and its Write emits them in insertion order.
    /// </summary>
    protected readonly List<TsModule> _items = new List<TsModule>();

    protected TsModule()
    {
    }

    public IEnumerable<TsModule> Items => _items;

    public abstract void Write(StringBuilder stringBuilder, Action<Type> insertType);
}

internal class TsProperty : TsModule
{
    private readonly string _summary;
    private string _name;
    private Type _type;

    public TsProperty(string name, PropertyInfo info)
    {
        _name = name;
        _type = info.PropertyType;
        // Summary lines are joined with "; " so the text fits on the single-line comment written
        // above the property.
        _summary = (info.GetSummary() ?? "").Replace("\r\n", "; ");
    }

    public TsProperty(string name, FieldInfo info)
    {
        _name = name;
        _type = info.FieldType;
        _summary = (info.GetSummary() ?? "").Replace("\r\n", "; ");
    }

    public override void Write(StringBuilder stringBuilder, Action<Type> insertType)
    {
        stringBuilder.AppendLine($"\t// {_summary}");
        // String and object are classes but map directly to TypeScript types, so they are not
        // reported as models.
        if (_type.IsClass && _type != typeof(string) && _type != typeof(object))
        {
            // Any generic enumerable class is written as an array of its first type argument, e.g.
            // a List<Foo> property Items gives "public Items: Foo[];", and only Foo is reported.
            if (_type.IsGenericType && _type.IsAssignableTo(typeof(IEnumerable)))
            {
                insertType(_type.GetGenericArguments()[0]);
                stringBuilder.AppendLine($"\tpublic {_name}: {ConvertType(_type.GetGenericArguments()[0])}[];");
                return;
            }
            else if (_type.IsArray)
            {
                insertType(_type.GetElementType());
                stringBuilder.AppendLine($"\tpublic {_name}: {ConvertType(_type.GetElementType())}[];");
                return;
            }
            insertType(_type);
        }
        // Enums, including nullable ones, are reported unwrapped so the enum itself gets
        // generated.
        if ((Nullable.GetUnderlyingType(_type) ?? _type).IsEnum)
        {
            insertType(Nullable.GetUnderlyingType(_type) ?? _type);
        }
        stringBuilder.AppendLine($"\tpublic {_name}: {ConvertType(_type)};");
    }

    public static bool IsFlagsEnum(Type source)
    {
        return source.GetCustomAttributes().OfType<FlagsAttribute>().Any();
    }

    private string ConvertType(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (IsNumeric(type))
        {
            return "number";
        }
        if (type == typeof(object))
        {
            return "any";
        }
        if (type == typeof(DateTime))
        {
            return "Date";
        }
        // Nullable value types are unwrapped first, so e.g. bool? gives "boolean" and DateTime? gives
        // "Date". Numbers were already handled above.
        if ((type.IsClass && !type.Equals(typeof(string))) || type.IsEnum)
        {
            return type.Name;
        }
        else
        {
            // Remaining value types and string are lowercased: bool gives "boolean", and string,
            // excluded from the class branch above, gives "string".
            if (type.IsGenericType)
            {
                // A generic value type is named after its first type argument, in lower case.
                return type.GetGenericArguments()[0].Name.ToLower();
            }
            else
            {
                return type.Name.ToLower();
            }
        }
    }

    /// <summary>
    /// CLR numeric types that all become the TypeScript "number" type.
    /// </summary>
    private static readonly HashSet<Type> NumericTypes = new HashSet<Type>
    {
        typeof(int),
        typeof(double),
        typeof(decimal),
        typeof(long),
        typeof(short),
        typeof(sbyte),
        typeof(byte),
        typeof(ulong),
        typeof(ushort),
        typeof(uint),
        typeof(float)
    };

    public static bool IsNumeric(Type myType)
    {
        return NumericTypes.Contains(Nullable.GetUnderlyingType(myType) ?? myType);
    }
}

internal class TsEnum : TsModule
{
    private readonly Type _type;

    public TsEnum(Type type)
    {
        _type = type;
    }

    public override void Write(StringBuilder stringBuilder, Action<Type> insertType)
    {
        stringBuilder.AppendLine(string.Format(Splitter, _type.GetSummary()));
        stringBuilder.AppendLine("export enum " + _type.Name + "  {");
        // Distinct drops aliases that share a value. Values are written as their underlying
        // numeric type.
        foreach (object v in Enum.GetValues(_type).OfType<object>().Distinct())
        {
            // Enum.GetValues yields only defined values, so ToString gives a member name, and
            // GetMember finds that member for its summary.
            MemberInfo[] memInfo = _type.GetMember(v?.ToString() ?? "");
            stringBuilder.AppendLine($"\t// {memInfo[0].GetSummary()}");
            // A member Green with value 2 is written as "Green = 2,".
            stringBuilder.AppendLine($"\t{v} = {Convert.ChangeType(v, Enum.GetUnderlyingType(_type))},");
        }
        stringBuilder.AppendLine("}");
        stringBuilder.AppendLine();
    }
}

internal class TsClass : TsModule
{
    private readonly Type _baseType;
    private readonly Type _type;
    private string _baseName;

    public TsClass(Type type)
    {
        _type = type;
        _baseType = type.BaseType;
        // Only a base whose name contains "Proxy", or that carries ProxyAttribute, becomes the
        // "extends" target; other bases get no extends clause.
        if (_baseType != null && (_baseType.Name.Contains("Proxy") || _baseType.GetCustomAttributes().Any(a => a.GetType() == typeof(ProxyAttribute))))
        {
            _baseName = _baseType.Name;
        }
        PropertyDescriptor[] baseProps = TypeDescriptor.GetProperties(type.BaseType).OfType<PropertyDescriptor>().ToArray();
        // Properties the base type also exposes are left out, so the class lists only what it
        // adds; properties marked [Browsable(false)] are skipped too.
        PropertyDescriptor[] props = TypeDescriptor.GetProperties(type).OfType<PropertyDescriptor>().Where(p => p.IsBrowsable && !baseProps.Contains(p)).ToArray();
        foreach (PropertyDescriptor prop in props)
        {
            AddProperty(new TsProperty(prop.Name, type.GetProperty(prop.Name)));
        }
        // Public fields follow the properties and are written the same way.
        FieldInfo[] fields = type.GetFields().Where(f => f.IsPublic).ToArray();
        foreach (FieldInfo field in fields)
        {
            AddProperty(new TsProperty(field.Name, field));
        }
    }

    private void AddProperty(TsProperty property)
    {
        _items.Add(property);
    }

    public override void Write(StringBuilder stringBuilder, Action<Type> insertType)
    {
        stringBuilder.AppendLine(string.Format(Splitter, _type.GetSummary()));
        // The arity suffix "`1" is removed from both names, so a generic "Page`1" is written as
        // "Page".
        stringBuilder.AppendLine("export class " + _type.Name.Replace("`1", "") + ((string.IsNullOrEmpty(_baseName?.Replace("`1", ""))) ? "" : " extends " + _baseName?.Replace("`1", "")) + " {");
        // The base type is reported even when no extends clause was written, unless it is object.
        if (_baseType != null && _baseType != typeof(object))
        {
            insertType(_baseType);
        }
        foreach (TsModule module in Items)
        {
            module.Write(stringBuilder, insertType);
        }
        stringBuilder.AppendLine("}");
        stringBuilder.AppendLine();
    }
}
