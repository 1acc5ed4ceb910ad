/*
 * Contract for an item that can be stopped through one Interrupt call.
 */
using System.Text.Json.Serialization;

namespace Rennodex.Panel.SvcOps.Model
{
    public interface IInterruptibleProcessingItem
    {
        void Interrupt();
    }
}
