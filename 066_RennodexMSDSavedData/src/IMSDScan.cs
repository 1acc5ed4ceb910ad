/*
 * Read-only view of one recorded scan, exposed to COM, that is also written and read through
 * ILargeCollectionItem.
 */
using System;
using System.Runtime.InteropServices;

namespace Rennodex.MSD.SavedData
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable interface identity; changing it breaks clients
    /// built against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("1003A81C-CBDE-48BC-9173-D3AED22CA6CB")]
    // ReSharper disable InconsistentNaming
    public interface IMSDScan : ILargeCollectionItem
    // ReSharper restore InconsistentNaming
    {
        float BeginTime { get; }

        ushort NumScanInGroup { get; }

        ushort NumSegment { get; }

        float StartMass { get; }

        float EndMass { get; }

        int Count { get; }

        float[] ArY { get; }

        float[] ArX { get; }

        float X(int i);

        float Y(int i);

        int GetIndex(float x);

        /// <summary>
        /// Номер скана
        /// </summary>
        int Id { get; }
    }
}
