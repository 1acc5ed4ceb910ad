/*
 * Contract pairing an InitVariables call with an event carrying variables.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.SvcOps.Model
{
    public interface IVariableInitializerProcessingItem
    {
        event Action<IEnumerable<ProcessingVariable>> OnInitVariables;

        void InitVariables();
    }
}
