/*
 * Carries one calibration code for the autosampler. Serialize maps the first body byte to
 * AsCalibration and skips the other 11 bytes, which makes a 12-byte body, and it raises an update
 * after a read.
 */
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
///     AS 校准
/// </summary>
public class AsCalibrationPacket : PacketBase
{
    public const string CalibrationPropertyName = nameof(Calibration);
    AsCalibration _calibration;

    protected override byte P => 0x0B;

    protected override byte C => 0x30;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte) Calibration, calibration => Calibration = (AsCalibration) calibration);
        wrapper.Skip(11);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public AsCalibration Calibration
    {
        get { return _calibration; }
        set => SetProperty(ref _calibration, value);
    }
}
