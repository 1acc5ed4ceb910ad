/*
 * Transfers data through a Stream, returns a bool and exposes progress.
 */
using System.IO;

namespace Rennodex.Panel.Common
{
    public interface ITransferDataSupport
    {
        bool TransferData(Stream stream);
        double TransferDataProgress { get; }
    }
}
