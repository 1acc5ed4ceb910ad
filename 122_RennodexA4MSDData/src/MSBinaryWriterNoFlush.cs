/*
 * An MSBinaryWriter with an empty Flush, so per-scan Flush calls pass nothing down.
 */
using System.IO;
using Rennodex.A4MSD.Data.StoreUtils;

namespace Rennodex.A4MSD.Data;

internal class MSBinaryWriterNoFlush : MSBinaryWriter
{
    public MSBinaryWriterNoFlush(Stream stream) : base(stream)
    {
    }

    public override void Flush()
    {
    }
}
