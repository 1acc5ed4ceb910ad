/*
 * Holds a list of processing variables as one pipeline step. Other code reads them through
 * GetVariables and appends to them through AddVariables. Running the step changes nothing; it only
 * reports success with the variable ids joined by commas.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.SvcOps.Model;
/// <summary>
/// Инициализатор переменных
/// </summary>
public class SetVariablesSmartOperationItem : SmartOperationItem, IVariablesContainerProcessingItem
{
    /// <summary>Имя свойства "Переменные"</summary>
    public const string VariablesPropertyName = "Variables";
    

    /// <summary>
    /// Идентификатор команды
    /// </summary>
    public override string Id
    {
        get { return "SetVariablesSmartOperationItem"; }
    }

    /// <summary>
    /// имя команды
    /// </summary>
    public override string Name
    {
        get { return "Задание переменных"; }
    }

    /// <summary>
    /// Переменные
    /// </summary>
    private ObservableCollection<ProcessingVariable> _variables = new ObservableCollection<ProcessingVariable>();

    /// <summary>Реализация операции пакетной обработки параметров. </summary>
    protected override ProcessingResult DoWork()
    {
        // Example: variables with ids a and b make the message end in "a, b"; an empty list leaves
        // nothing after the fixed text.
        return new ProcessingResult(this, ProcessingStatus.Succided, $"Имеем на борту переменные {string.Join(", ", Variables.Select(v => v.Id))}");
    }

    /// <summary>Переменные для инициализации</summary>
    public ObservableCollection<ProcessingVariable> Variables
    {
        get { return _variables; }
        set { SetProperty(ref _variables, value, VariablesPropertyName); }
    }

    /// <inheritdoc />
    public override SmartOperationItem CreateInstance()
    {
        return new SetVariablesSmartOperationItem();
    }

    /// <inheritdoc />
    public IEnumerable<ProcessingVariable> GetVariables()
    {
        // Returns the collection itself, not a copy, so variables added later show up for anyone
        // holding it.
        return Variables;
    }

    /// <inheritdoc />
    public void AddVariables(params ProcessingVariable[] variables)
    {
        // Adds each variable in order without checking ids; the section filters out duplicates
        // before calling this.
        foreach (var v in variables)
        {
            Variables.Add(v);
        }
    }
}
