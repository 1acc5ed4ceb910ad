/*
 * The current state of a smart operation: id, names, flags for busy, preset, modified preset and
 * instrument synchronization, and named sections of items.
 */
using Rennodex.Panel.SvcOps.Model;

namespace Rennodex.Panel3.Model.SmartOperation;

public class SmartOperationStateProxy
{
    public string? Id { get; set; }
    public string? NameRu { get; set; }
    public string? NameEn { get; set; }
    public string? NameZh { get; set; }
    public bool IsBusy { get; set; }
    public bool IsPreset { get; set; }
    public bool IsPresetModified { get; set; }
    public bool IsInstrumentSynchronized { get; set; }
    public SmartOperationSectionProxy[]? Sections { get; set; }
}

public class SmartOperationSectionProxy
{
    public string? Name { get; set; }
    /// <summary>
    /// Holds SmartOperationItem from the service-operations model, not SmartOperationItemProxy.
    /// </summary>
    public SmartOperationItem[]? Items { get; set; }
}
