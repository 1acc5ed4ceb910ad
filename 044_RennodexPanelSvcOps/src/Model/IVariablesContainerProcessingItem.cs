/*
 * Item holding variables: GetVariables reads them, and AddVariables appends one or more.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.SvcOps.Model
{
    public interface IVariablesContainerProcessingItem
    {
        IEnumerable<ProcessingVariable> GetVariables();
        void AddVariables(params ProcessingVariable[] variables);
    }
}
