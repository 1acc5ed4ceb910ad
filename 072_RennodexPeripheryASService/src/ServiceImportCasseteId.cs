/*
 * Integer identifiers counted up without gaps from Id = 1 to Block = 7.
 */
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum ServiceImportCasseteId: int
    {
        Id = 1,
        CasseteCount,
        CasseteStart,
        CarreteUp,
        CarreteDown,
        Syringe,
        Block
    }
}
