/*
 * Turns XML service-operation files, embedded as resources in this assembly, into smart
 * operations. It can also compare and merge them with operations the user already has. Load parses
 * every matching resource through Convert, which maps each event element to a processing item by
 * its xsi:type. FillTranslations copies missing English and Chinese texts from a preset into a
 * stored operation. It only does so where the Russian text is unchanged and the items line up by
 * position and type. IsModified compares the item settings that matter for running.
 */
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Rennodex.Panel.Common;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.SvcOps.Model;

public static class SmartOperationPresets
{
	private const string ResourcePrefix = "Presets/";
	private const string ResourceExtension = ".sop";

	/// <summary>
	/// Resources are sorted by name, so presets come out in a stable order. A resource that fails
	/// to parse is logged and skipped, and the others still load.
	/// </summary>
	public static SmartOperation[] Load()
	{
		var assembly = typeof(SmartOperationPresets).Assembly;
		var result = new List<SmartOperation>();
		foreach (var resource in assembly.GetManifestResourceNames()
			.Where(n => n.StartsWith(ResourcePrefix) && n.EndsWith(ResourceExtension))
			.OrderBy(n => n))
		{
			try
			{
				using var stream = assembly.GetManifestResourceStream(resource);
				result.Add(Convert(XDocument.Load(stream)));
			}
			catch (Exception exception)
			{
				EventsLogger.Error("SmartOperationPresets", exception, "{9E2C6B14-3A7D-4F58-B1C0-8D4E2F6A7B93}");
			}
		}
		return result.ToArray();
	}

	public static SmartOperation Convert(XDocument document)
	{
		var root = document.Root;
		var operation = new SmartOperation
		{
			Id = Text(root, "Id") ?? Guid.NewGuid().ToString("N"),
			NameRu = Text(root, "Name") ?? "Сервисная операция",
			NameEn = Text(root, "NameEn"),
			NameZh = Text(root, "NameZh")
		};
		// All events go into one section named after the operation. FillTranslations and
		// IsModified rely on this, because they only look at the first section.
		var section = new SmartOperationProcessingSection { Name = operation.AnyName };
		var xsi = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
		foreach (var element in root.Element("Events")?.Elements("ServiceOperationEvent") ?? Enumerable.Empty<XElement>())
		{
			var type = (string)element.Attribute(xsi + "type");
			var item = ConvertEvent(type, element);
			// Event types without a mapping are logged at debug level and left out. The other
			// events of the operation are still converted.
			if (item == null)
			{
				EventsLogger.Debug("SmartOperationPresets", $"Событие {type} операции «{operation.AnyName}» не переносится");
				continue;
			}
			// A missing or unparsable IsActive means the item is active.
			item.IsActive = Bool(element, "IsActive", true);
			// For a wait-for-user item the comment elements were already used as its prompt in
			// ConvertEvent, so they are not copied again as comments.
			if (item is not WaitForUserActionSmartOperationItem)
			{
				item.CommentRu = Text(element, "Comment");
				item.CommentEn = Text(element, "CommentEn");
				item.CommentZh = Text(element, "CommentZh");
			}
			section.Items.Add(item);
		}
		operation.Sections.Add(section);
		return operation;
	}

	/// <summary>
	/// Only empty target texts are filled, and only where the Russian text still equals the
	/// preset's. Text the user edited is left untouched. Items are paired by index and only when
	/// counts and every type match. Example: both have 3 items of the same types, item 1 has the
	/// same CommentRu and an empty CommentEn, and the preset has an English comment. That comment
	/// is copied and the result is true.
	/// </summary>
	public static bool FillTranslations(SmartOperation operation, SmartOperation preset)
	{
		var result = false;
		if (operation.NameRu == preset.NameRu)
		{
			result |= Fill(operation.NameEn, preset.NameEn, v => operation.NameEn = v);
			result |= Fill(operation.NameZh, preset.NameZh, v => operation.NameZh = v);
		}
		var items = operation.Sections.FirstOrDefault()?.Items;
		var presetItems = preset.Sections.FirstOrDefault()?.Items;
		if (items == null || presetItems == null || items.Count != presetItems.Count)
			return result;
		// A single type mismatch at any index stops all per-item filling. Name translations filled
		// above still count.
		if (items.Where((item, i) => item.GetType() != presetItems[i].GetType()).Any())
			return result;
		for (var i = 0; i < items.Count; i++)
		{
			var item = items[i];
			var source = presetItems[i];
			if (item.CommentRu == source.CommentRu)
			{
				result |= Fill(item.CommentEn, source.CommentEn, v => item.CommentEn = v);
				result |= Fill(item.CommentZh, source.CommentZh, v => item.CommentZh = v);
			}
			if (item is WaitForUserActionSmartOperationItem user && presetItems[i] is WaitForUserActionSmartOperationItem presetUser && user.PromptRu == presetUser.PromptRu)
			{
				result |= Fill(user.PromptEn, presetUser.PromptEn, v => user.PromptEn = v);
				result |= Fill(user.PromptZh, presetUser.PromptZh, v => user.PromptZh = v);
			}
			if (item is SetVariablesSmartOperationItem variables && presetItems[i] is SetVariablesSmartOperationItem presetVariables)
			{
				foreach (var variable in variables.Variables)
				{
					// Variables are matched by Id, not by position. Variables the preset lacks, or
					// whose Russian description changed, are skipped.
					var presetVariable = presetVariables.Variables.FirstOrDefault(v => v.Id == variable.Id);
					if (presetVariable == null || variable.DescriptionRu != presetVariable.DescriptionRu)
						continue;
					result |= Fill(variable.DescriptionEn, presetVariable.DescriptionEn, v => variable.DescriptionEn = v);
					result |= Fill(variable.DescriptionZh, presetVariable.DescriptionZh, v => variable.DescriptionZh = v);
				}
			}
		}
		return result;
	}

	public static bool IsModified(SmartOperation operation, SmartOperation preset)
	{
		var items = operation.Sections.FirstOrDefault()?.Items;
		var presetItems = preset.Sections.FirstOrDefault()?.Items;
		// A missing section counts as zero items. Example: a missing section against an empty one
		// is not modified, while 2 items against 3 is modified.
		if ((items?.Count ?? 0) != (presetItems?.Count ?? 0))
			return true;
		if (items == null || presetItems == null)
			return false;
		return items.Where((item, i) => !SameSettings(item, presetItems[i])).Any();
	}

	/// <summary>
	/// Instrument id and display names are not compared. Only device id, device number and
	/// parameter id identify the parameter. Each cast in the switch is valid because the types were
	/// checked to be equal first.
	/// </summary>
	private static bool SameSettings(SmartOperationItem item, SmartOperationItem source)
	{
		if (item.GetType() != source.GetType() || item.IsActive != source.IsActive)
			return false;
		if (item is ParamDependentSmartOperationItem context && source is ParamDependentSmartOperationItem sourceContext)
		{
			var a = context.ParamId ?? new ParamId();
			var b = sourceContext.ParamId ?? new ParamId();
			if (!SameText(a.DeviceId, b.DeviceId) || a.DeviceNumber != b.DeviceNumber || !SameText(a.ParameterId, b.ParameterId))
				return false;
			// ParamType is not compared for set items, because ConvertEvent always gives them
			// Assigned.
			if (item is not SetParamSmartOperationItem && context.ParamType != sourceContext.ParamType)
				return false;
		}
		return item switch
		{
			SetParamSmartOperationItem set => SameText(set.VariableId, ((SetParamSmartOperationItem)source).VariableId) &&
				(!string.IsNullOrEmpty(set.VariableId) || SameText(set.Value, ((SetParamSmartOperationItem)source).Value)),
			GetParamValueProcessingItem get => SameText(get.VariableId, ((GetParamValueProcessingItem)source).VariableId),
			WaitForParamValueSmartOperationItem wait => SameText(wait.Value, ((WaitForParamValueSmartOperationItem)source).Value) &&
				wait.Tolerance.Equals(((WaitForParamValueSmartOperationItem)source).Tolerance),
			WaitForTimeSmartOperationItem time => time.WaitTime.Equals(((WaitForTimeSmartOperationItem)source).WaitTime),
			ChromatographCommandProcessingItem command => command.Command == ((ChromatographCommandProcessingItem)source).Command,
			SetVariablesSmartOperationItem variables => (variables.Variables?.Select(v => v.Id) ?? Enumerable.Empty<string>())
				.SequenceEqual((((SetVariablesSmartOperationItem)source).Variables)?.Select(v => v.Id) ?? Enumerable.Empty<string>()),
			_ => true
		};
	}

	/// <summary>
	/// Empty and null count as equal. For example, SameText("", null) is true, while "a" and "A"
	/// differ.
	/// </summary>
	private static bool SameText(string? a, string? b) => (string.IsNullOrEmpty(a) ? null : a) == (string.IsNullOrEmpty(b) ? null : b);

	/// <summary>
	/// Returns true only when it writes. Example: current null and translation "Pump" sets "Pump".
	/// Current "Pump" with any translation leaves it unchanged.
	/// </summary>
	private static bool Fill(string? current, string? translation, Action<string> set)
	{
		if (!string.IsNullOrEmpty(current) || string.IsNullOrEmpty(translation))
			return false;
		set(translation!);
		return true;
	}

	private static SmartOperationItem? ConvertEvent(string type, XElement element) => type switch
	{
		"VariablesEvent" => new SetVariablesSmartOperationItem
		{
			Variables = new System.Collections.ObjectModel.ObservableCollection<ProcessingVariable>(
				element.Element("Variables")?.Elements("Variable").Select(v => new ProcessingVariable
				{
					Id = Text(v, "Id"),
					Value = Number(v, "Value"),
					DescriptionRu = Text(v, "Description"),
					DescriptionEn = Text(v, "DescriptionEn"),
					DescriptionZh = Text(v, "DescriptionZh")
				}) ?? Enumerable.Empty<ProcessingVariable>())
		},
		"GetParamValueEvent" => new GetParamValueProcessingItem
		{
			ParamId = ConvertParamId(element),
			ParamType = ConvertParamType(element),
			VariableId = Text(element, "VariableId")
		},
		"SetParamEvent" => new SetParamSmartOperationItem
		{
			ParamId = ConvertParamId(element),
			ParamType = ParamType.Assigned,
			Value = Text(element, "Formula")
		},
		"WaitValueEvent" => new WaitForParamValueSmartOperationItem
		{
			ParamId = ConvertParamId(element),
			ParamType = ConvertParamType(element),
			Value = Text(element, "Value"),
			Tolerance = 0.5
		},
		"TimeWaitEvent" => new WaitForTimeSmartOperationItem { WaitTime = Number(element, "TimeToWait") },
		"CommandEvent" => new ChromatographCommandProcessingItem
		{
			Command = Enum.TryParse<ChromatographCommand>(Text(element, "ChromatorgaphCommand"), out var command)
				? command
				: ChromatographCommand.None
		},
		"WaitUserActivityEvent" => new WaitForUserActionSmartOperationItem
		{
			PromptRu = Text(element, "Comment"),
			PromptEn = Text(element, "CommentEn"),
			PromptZh = Text(element, "CommentZh")
		},
		_ => null
	};

	/// <summary>
	/// A missing ParamId element gives a default ParamId. The device number is parsed as a double
	/// and cast, so "2.7" becomes 2 and a missing value becomes 0.
	/// </summary>
	private static ParamId ConvertParamId(XElement element)
	{
		var paramId = element.Element("ParamId");
		if (paramId == null)
			return new ParamId();
		return new ParamId
		{
			InstrumentId = Text(paramId, "InstrumentId"),
			DeviceId = Text(paramId, "DeviceId"),
			DeviceNumber = (int)Number(paramId, "DeviceNumber"),
			ParameterId = Text(paramId, "ParameterId"),
			DeviceName = Text(paramId, "DeviceName"),
			ParamName = Text(paramId, "ParamName"),
			IsParamIdManual = Bool(paramId, "IsParamIdManual", false)
		};
	}

	/// <summary>
	/// A missing or unknown parameter type falls back to Measured.
	/// </summary>
	private static ParamType ConvertParamType(XElement element) =>
		Enum.TryParse<ParamType>(Text(element, "ParamType"), out var type) ? type : ParamType.Measured;

	private static string? Text(XElement element, string name)
	{
		var value = element.Element(name)?.Value;
		return string.IsNullOrEmpty(value) ? null : value;
	}

	/// <summary>
	/// Parsed with the invariant culture, so "1.5" is 1.5 on any system. Missing or bad text gives
	/// 0.
	/// </summary>
	private static double Number(XElement element, string name) =>
		double.TryParse(Text(element, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

	/// <summary>
	/// bool.TryParse accepts "true" or "false" in any letter case. Anything else gives the default.
	/// </summary>
	private static bool Bool(XElement element, string name, bool defaultValue) =>
		bool.TryParse(Text(element, name), out var value) ? value : defaultValue;
}
