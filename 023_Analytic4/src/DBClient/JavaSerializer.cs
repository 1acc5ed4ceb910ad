/*
 * Turns objects into nested string-keyed dictionaries by reflection and hands them to the
 * IJavaSerializer in the static Serializer field. That serializer does the text conversion and
 * must be assigned before any serialize or deserialize call. FillDic walks public properties
 * recursively, and SerializeToString decides whether to flatten first. The stream and file helpers
 * wrap these calls in UTF-8 bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;

namespace Analytic4.DBClient;

public interface IJavaSerializer
{
    string Serialize(object obj);
    T Deserialize<T>(string value);
}

public static class JavaSerializer
{
    /// <summary>
    /// This field is shared process-wide and is null until assigned.
    /// </summary>
    public static IJavaSerializer Serializer;

    public static Dictionary<string, object> ConvertToDic(object obj, bool convertNull = false)
    {
        var dic = new Dictionary<string, object>();
        // A null object gives an empty dictionary, not null.
        if (obj == null) return dic;

        FillDic(dic, obj, convertNull);

        return dic;
    }

    public static Dictionary<string, object>[] ConvertToDicArray(IEnumerable obj, bool convertNull = false)
    {
        var list = new List<Dictionary<string, object>>();
        if (obj == null) return list.ToArray();

        foreach (var @object in obj) list.Add(ConvertToDic(@object, convertNull));

        return list.ToArray();
    }

    /// <summary>
    /// Properties marked Browsable(false) are skipped, and null values are skipped unless
    /// convertNull is set. Each remaining value is stored under its property name, overwriting any
    /// existing key.
    /// </summary>
    public static void FillDic(Dictionary<string, object> dic, object obj, bool convertNull)
    {
        if (obj == null) return;
        var type = obj.GetType();
        foreach (var prop in type.GetProperties())
        {
            var arr = prop.GetCustomAttributes(typeof(BrowsableAttribute), true);
            if (arr.Length == 0 || ((BrowsableAttribute)arr[0]).Browsable)
            {
                var val = prop.GetValue(obj, null);
                if (convertNull || val != null)
                {
                    // Types in a namespace starting with "System" and enum types are stored as they
                    // are; all other property types are flattened recursively into nested dictionaries.
                    if (prop.PropertyType.FullName.StartsWith("System") || prop.PropertyType.IsEnum)
                    {
                        dic[prop.Name] = val;
                    }
                    else
                    {
                        // With convertNull, a null property of a non-System class type gets an
                        // empty dictionary rather than null, because FillDic returns at once on
                        // null.
                        var subdic = new Dictionary<string, object>();

                        // Any non-System enumerable becomes an array of dictionaries, one per
                        // element, each filled by FillDic.
                        if (val is IEnumerable enumerable)
                        {
                            var list = new List<Dictionary<string, object>>();
                            foreach (var @object in enumerable)
                            {
                                var dic1 = new Dictionary<string, object>();
                                FillDic(dic1, @object, convertNull);
                                list.Add(dic1);
                            }

                            dic[prop.Name] = list.ToArray();
                        }
                        else
                        {
                            dic[prop.Name] = subdic;
                            FillDic(subdic, val, convertNull);
                        }
                    }
                }
            }
        }
    }

    public static string SerializeToString(object obj, bool convertNull = false)
    {
        // Dictionaries are already in final form and go straight to the serializer.
        if (obj is Dictionary<string, object> || obj is IEnumerable<Dictionary<string, object>>)
            return Serializer.Serialize(obj);

        if (obj is IEnumerable) 
        {
            // Collection types whose full name starts with System, such as List<T> of any element
            // type, are serialized unflattened. An array of a non-System element type, such as
            // Foo[], is flattened element by element.
            if (obj.GetType().FullName.StartsWith("System"))
                return JavaSerializer.Serializer.Serialize(obj);

            return Serializer.Serialize(ConvertToDicArray((IEnumerable)obj, convertNull));
        }

        return Serializer.Serialize(ConvertToDic(obj, convertNull));
    }

    public static T DeserializeFromString<T>(string text)
    {
        return Serializer.Deserialize<T>(text);
    }

    public static T DeserializeFromStream<T>(Stream stream)
    {
        // Reads stream.Length bytes in one Read from the current position, so the stream must
        // report its length; the bytes are decoded as UTF-8.
        var bytes = new byte[(int)stream.Length];
        stream.Read(bytes, 0, bytes.Length);

        return DeserializeFromString<T>(Encoding.UTF8.GetString(bytes));
    }

    public static void SerializeToStream(object obj, Stream stream)
    {
        // This path always leaves nulls out.
        var str = SerializeToString(obj, false);
        var bytes = Encoding.UTF8.GetBytes(str);
        stream.Write(bytes, 0, bytes.Length);
    }

    public static void SerializeToFile(object obj, string fileName)
    {
        // FileMode.Create replaces any existing file.
        using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
        {
            SerializeToStream(obj, file);
        }
    }

    public static T DeserializeFromFile<T>(string fileName)
    {
        using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
        {
            return DeserializeFromStream<T>(file);
        }
    }

    public static Dictionary<string, object> DeserializeToDicFromString(string text)
    {
        return DeserializeFromString<Dictionary<string, object>>(text);
    }
}
