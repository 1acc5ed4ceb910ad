/*
 * Contract for an item exposing a single parameterless Summarize operation.
 */
using System.Text.Json.Serialization;

namespace Rennodex.Panel.SvcOps.Model
{
    public interface ISummarizingProcessingItem
    {
        void Summarize();
    }
}
