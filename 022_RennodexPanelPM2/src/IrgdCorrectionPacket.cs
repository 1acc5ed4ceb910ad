/*
 * Packet 0xEF carries four pressure-sensor offsets as 32-bit floats, 16 bytes in all. They are
 * read into or written from one array that callers edit through PressureSensorOffsets, and Updated
 * follows each read.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

internal class IrgdCorrectionPacket : NotifyPropertyChanged, IPacket<byte>
{
    private static readonly byte MaxLength = new Lazy<byte>(() => new IrgdCorrectionPacket().Length()).Value;

    #region ID

    private const byte Id = 0xEF;

    #endregion


    private readonly float[] _pressureSensorOffsets = new float[4];
    public float[] PressureSensorOffsets => _pressureSensorOffsets;

    public void Serialize(Wrapper wrapper)
    {
        for (var i = 0; i < _pressureSensorOffsets.Length; i++)
        {
            // j holds this iteration's index, so each lambda addresses its own slot rather than
            // the loop variable's final value.
            var j = i;
            wrapper.AsSingle(() => _pressureSensorOffsets[j], f => _pressureSensorOffsets[j] = f);
        }

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }


    byte IPacket<byte>.Id => Id;
    byte IPacket<byte>.MaxLength => MaxLength;

    public event EventHandler? Updated;

    protected virtual void RaiseUpdated()
    {
        Updated?.Invoke(this, EventArgs.Empty);
    }
}
