/*
 * Exposes analysis chromatograms to the panel's API in lightweight forms. GetProjects asks the
 * analytics database server for projects through a lazily created client. The other public methods
 * look up the chromatogram held for a project in AnalyticDataManager and return an empty result or
 * null when there is none. The JSON form is serialized with options whose resolver strips numeric
 * array properties, set up once in the static constructor. The property list comes from walking
 * the chromatogram's wrapper tree to a bounded depth.
 */
using Analytic4.DBClient;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic;
using Rennodex.DataManager.Analytic.Wrappers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Diagnostics.Proxy;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.ModBusServer.Model.Proxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

namespace Rennodex.Panel3.Helpers;

/// <summary>
/// Доступ к хроматограммам анализа по проекту: список проектов с сервера,
/// JSON хроматограммы, свойства, каналы и имена компонентов.
/// </summary>
public static class ChromatogramSampleHelper
{
    /// <summary>
    /// Created on first access to Value, using the DBUrl in effect at that moment; later URL
    /// changes do not reach this client.
    /// </summary>
    private static readonly Lazy<DBClientWrapper> Client = new(() => new DBClientWrapper(ChromatogramUploader.DBUrl));

    /// <summary>
    /// Deepest level CollectProperties still visits; the root wrapper is level 0.
    /// </summary>
    private const int MaxPropertyDepth = 8;

    /// <summary>Опции сериализации хроматограммы без массивов отсчётов (double[] и float[]).</summary>
    private static readonly JsonSerializerOptions SampleOptions;

    /// <summary>Проекты анализов с сервера; пустой список, если сервер не задан или ответил ошибкой.</summary>
    public static async Task<A4Project[]> GetProjects()
    {
        if (string.IsNullOrEmpty(ChromatogramUploader.DBUrl) || string.IsNullOrEmpty(ChromatogramUploader.AuthUrl))
        {
            EventsLogger.Info(typeof(ChromatogramSampleHelper),
                              "Список проектов недоступен: не заданы db_url и auth_url в командной строке панели");
            return Array.Empty<A4Project>();
        }
        // Reached only when both URLs are set, so the client is not created otherwise.
        Response<A4Project> response = await Client.Value.GetProjects();
        if (response.HasException)
        {
            return Array.Empty<A4Project>();
        }
        // Null entries and projects without an id are dropped.
        return response.items.Where(i => i?.id != null).ToArray();
    }

    /// <summary>JSON хроматограммы проекта без массивов отсчётов; null, если данных по проекту нет.</summary>
    public static string GetChromatogramJson(string project)
    {
        Chromatogram chromatogram = AnalyticDataManager.Instance[project];
        if (chromatogram == null)
        {
            return null;
        }
        return Serializer.JsonSerializeToString(chromatogram, SampleOptions);
    }

    /// <summary>Плоский список свойств хроматограммы проекта.</summary>
    public static ChromatogramPropertyProxy[] GetChromatogramProperties(string project)
    {
        Chromatogram chromatogram = AnalyticDataManager.Instance[project];
        if (chromatogram == null)
        {
            return Array.Empty<ChromatogramPropertyProxy>();
        }
        List<ChromatogramPropertyProxy> result = new();
        try
        {
            // The root wrapper has no parent and is named "Chromatogram".
            ChromatogramWrapper wrapper = new(null, "Chromatogram", chromatogram);
            CollectProperties(wrapper, result, 0);
        }
        catch (Exception ex)
        {
            // Entries collected before the failure are still returned.
            EventsLogger.Error(typeof(ChromatogramSampleHelper), ex);
        }
        return result.ToArray();
    }

    /// <summary>Каналы хроматограммы, у которых задан исходный идентификатор.</summary>
    public static ChromatogramChannelProxy[] GetChannels(string project)
    {
        Chromatogram chromatogram = AnalyticDataManager.Instance[project];
        if (chromatogram == null)
        {
            return Array.Empty<ChromatogramChannelProxy>();
        }
        return chromatogram.Channels
            .Where(ch => ch?.info?.original_id != null)
            .Select(ch => new ChromatogramChannelProxy
            {
                Id = ch.info.original_id,
                Name = ch.name ?? ch.info.original_id
            })
            .ToArray();
    }

    /// <summary>Уникальные имена компонентов хроматограммы в алфавитном порядке.</summary>
    public static string[] GetComponentNames(string project)
    {
        Chromatogram chromatogram = AnalyticDataManager.Instance[project];
        if (chromatogram == null)
        {
            return Array.Empty<string>();
        }
        return chromatogram.Components
            .Select(c => c.Name)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct()
            .OrderBy(name => name)
            .ToArray();
    }

    /// <summary>Рекурсивно обходит обёртки свойств хроматограммы, копируя значения в плоский список прокси.</summary>
    private static void CollectProperties(WrapperBase wrapper, List<ChromatogramPropertyProxy> result, int depth)
    {
        // With MaxPropertyDepth 8, wrappers at levels 0 through 8 are processed and level 9 or
        // deeper is cut off, which also ends the walk on cyclic object graphs.
        if (wrapper == null || depth > MaxPropertyDepth)
        {
            return;
        }
        // A property wrapper is a leaf: its path, full visual name and displayed value become one
        // entry, and its contents are not walked.
        if (wrapper is PropertyWrapper property)
        {
            result.Add(new ChromatogramPropertyProxy
            {
                Path = property.Path,
                Name = property.FullVisualName,
                Value = property.VisualValue
            });
            return;
        }
        if (wrapper is ClassWrapper classWrapper)
        {
            foreach (WrapperBase child in classWrapper.Properties.Values)
            {
                CollectProperties(child, result, depth + 1);
            }
            return;
        }
        // Wrappers of any other kind add nothing.
        if (wrapper is EnumerableWrapper enumerable)
        {
            foreach (WrapperBase item in enumerable.Items)
            {
                CollectProperties(item, result, depth + 1);
            }
        }
    }

    static ChromatogramSampleHelper()
    {
        // Copies the shared default options so that replacing the resolver here does not affect
        // other serializations.
        SampleOptions = new JsonSerializerOptions(Serializer.DefaultOptions);
        DefaultJsonTypeInfoResolver resolver = new();
        // The modifier runs on each type's contract as it is built, so nested types lose their
        // numeric arrays too.
        resolver.Modifiers.Add(DropNumericArrays);
        // Any resolver carried over from the defaults is replaced by this one.
        SampleOptions.TypeInfoResolver = resolver;
    }

    private static void DropNumericArrays(JsonTypeInfo typeInfo)
    {
        // Iterates backwards so RemoveAt does not shift properties not yet checked.
        for (int i = typeInfo.Properties.Count - 1; i >= 0; i--)
        {
            Type type = typeInfo.Properties[i].PropertyType;
            // Only these exact array types are removed; a List<double> or a jagged double[][]
            // stays in the output.
            if (type == typeof(double[]) || type == typeof(double?[])
                || type == typeof(float[]) || type == typeof(float?[]))
            {
                typeInfo.Properties.RemoveAt(i);
            }
        }
    }
}
