/*
 * Integer identifiers counted up without gaps from Id = 1 to CalibrationZ = 7.
 */
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum ServiceExportId: int
    {
        Id = 1,
        Mode,
        Engine,
        Clapan,
        CalibrationPosition,
        ResetCalibrationPosition,
        CalibrationZ
    }
}
