/*
 * Groups operation items and wires up their shared variables. Items that depend on variables get
 * lookup handlers, and items that initialize variables get a handler that stores new ones in a
 * container item. The wiring follows the collection: items are hooked on add and unhooked on
 * remove, and the wiring moves when Items is replaced. Variables are not stored here but gathered
 * from every container item on each read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.SvcOps.Model;

/// <summary>
/// Группа выполняемых операций процессинга СО
/// </summary>
public class SmartOperationProcessingSection : NotifyPropertyChanged
{
    /// <summary>Имя свойства "Имя группы"</summary>
    public const string NamePropertyName = "Name";

    /// <summary>Имя свойства "Выполняемые операции"</summary>
    public const string ItemsPropertyName = "Items";

    /// <summary>
    /// Имя группы
    /// </summary>
    private string _name = "New section";

    /// <summary>
    /// Выполняемые операции
    /// </summary>
    private ObservableCollection<SmartOperationItem> _items = new ObservableCollection<SmartOperationItem>();

    public SmartOperationProcessingSection()
    {
        // Later adds and removals subscribe and unsubscribe the items' variable events through
        // this handler.
        Items.CollectionChanged += ItemsCollectionChanged;
        Items.OfType<IVariableDependentProcessingItem>().ProcessAll(i =>
        {
            i.OnGetVariable += OnGetVariable;
            i.OnGetVariables += OnGetVariables;
        });
        Items.OfType<IVariableInitializerProcessingItem>().ProcessAll(i =>
        {
            i.OnInitVariables += OnInitVariables;
        });
    }

    /// <summary>
    /// If there is no container yet, a new SetVariablesSmartOperationItem is inserted at index 0
    /// and becomes the target.
    /// </summary>
    private void OnInitVariables(IEnumerable<ProcessingVariable> variables)
    {
        var variablesContainer = Items.OfType<IVariablesContainerProcessingItem>().FirstOrDefault();
        if (variablesContainer == null)
        {
            Items.Insert(0, new SetVariablesSmartOperationItem());
            variablesContainer = Items.OfType<IVariablesContainerProcessingItem>().FirstOrDefault();
        }

        foreach (var variable in variables)
        {
            // Variables is rebuilt on every pass, so an Id added earlier in this loop is seen
            // later: existing a with incoming a, b, b adds b only once.
            if (Variables.Any(v => v.Id == variable.Id))
            {
                continue;
            }

            // New variables go to the first container, even when several exist.
            variablesContainer?.AddVariables(variable);
        }
    }

    /// <summary>
    /// The calling item is ignored; every dependent item gets the same merged array.
    /// </summary>
    private IEnumerable<ProcessingVariable> OnGetVariables(IVariableDependentProcessingItem arg)
    {
        return Variables;
    }

    /// <summary>
    /// Имя группы
    /// </summary>
    public string Name
    {
        get { return _name; }
        set { SetProperty(ref _name, value, NamePropertyName); }
    }

    /// <summary>
    /// Выполняемые операции
    /// </summary>
    public ObservableCollection<SmartOperationItem> Items
    {
        get { return _items; }
        set
        {
            // Old items are unhooked before the swap so they stop calling into this section.
            if (_items != null)
            {
                _items.CollectionChanged -= ItemsCollectionChanged;
                _items.OfType<IVariableDependentProcessingItem>().ProcessAll(i =>
                {
                    i.OnGetVariable -= OnGetVariable;
                    i.OnGetVariables -= OnGetVariables;
                });
                _items.OfType<IVariableInitializerProcessingItem>().ProcessAll(i =>
                {
                    i.OnInitVariables -= OnInitVariables;
                });
            }

            SetProperty(ref _items, value, ItemsPropertyName);

            // Items already in the new collection are hooked, but unlike an add, initializers are
            // not asked to run InitVariables.
            if (_items != null)
            {
                _items.CollectionChanged += ItemsCollectionChanged;
                _items.OfType<IVariableDependentProcessingItem>().ProcessAll(i =>
                {
                    i.OnGetVariable += OnGetVariable;
                    i.OnGetVariables += OnGetVariables;
                });
                _items.OfType<IVariableInitializerProcessingItem>().ProcessAll(i =>
                {
                    i.OnInitVariables += OnInitVariables;
                });
            }
        }
    }

    /// <summary>
    /// A Replace carries both lists, so the outgoing item is unhooked and the incoming one hooked.
    /// </summary>
    private void ItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            e.OldItems.OfType<IVariableDependentProcessingItem>().ProcessAll(i =>
            {
                i.OnGetVariable -= OnGetVariable;
                i.OnGetVariables -= OnGetVariables;
            });
            e.OldItems.OfType<IVariableInitializerProcessingItem>().ProcessAll(i =>
            {
                i.OnInitVariables -= OnInitVariables;
            });
        }

        if (e.NewItems != null)
        {
            e.NewItems.OfType<IVariableDependentProcessingItem>().ProcessAll(i =>
            {
                i.OnGetVariable += OnGetVariable;
                i.OnGetVariables += OnGetVariables;
            });
            e.NewItems.OfType<IVariableInitializerProcessingItem>().ProcessAll(i =>
            {
                i.OnInitVariables += OnInitVariables;
                // Initialization goes through PanelThreadHelper instead of a direct call; a direct
                // call could make OnInitVariables insert into Items while this CollectionChanged
                // notification is still running.
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    PanelThreadHelper.Invoke(i.InitVariables);
                });
            });
        }
    }

    /// <summary>
    /// Returns null when no container holds the Id; if two containers share an Id, the first in
    /// Items order wins.
    /// </summary>
    private ProcessingVariable OnGetVariable(IVariableDependentProcessingItem item, string variableId)
    {
        return Variables.FirstOrDefault(v => v.Id == variableId);
    }

    /// <summary>
    /// A new array is built on each read, so callers see later additions only by reading again.
    /// </summary>
    private ProcessingVariable[] Variables => Items.OfType<IVariablesContainerProcessingItem>().SelectMany(i => i.GetVariables()).ToArray();
}
