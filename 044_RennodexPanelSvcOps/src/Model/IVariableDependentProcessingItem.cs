/*
 * Item that pulls variables through events, one by name or all at once, passing itself first, and
 * also exposes its own Variables.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.SvcOps.Model
{
    public interface IVariableDependentProcessingItem
    {
        event Func<IVariableDependentProcessingItem, string, ProcessingVariable> OnGetVariable;
        event Func<IVariableDependentProcessingItem, IEnumerable<ProcessingVariable>> OnGetVariables;

        IEnumerable<ProcessingVariable> Variables { get; }
    }
}
