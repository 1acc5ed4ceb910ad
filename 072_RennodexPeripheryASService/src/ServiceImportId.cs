/*
 * Integer identifiers counted up without gaps from Id = 1 to Shaker = 11.
 */
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum ServiceImportId: int
    {
        Id = 1,
        AxisX,
        AxisY,
        AxisZ,
        Piston,
        Touch,
        Syringe1,
        Syringe2,
        Lotok1,
        Lotok2,
        Shaker
    }
}
