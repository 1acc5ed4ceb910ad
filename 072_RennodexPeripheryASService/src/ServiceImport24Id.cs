/*
 * Identifiers counted from Id = 1; SyringeDet1 to SyringeDet3 are 6 to 8, and Block is 9.
 */
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum ServiceImport24Id: int
    {
        Id = 1,
        Cassete,
        Carete,
        Syringe,
        Touch,
        SyringeDet1,
        SyringeDet2,
        SyringeDet3,
        Block
    }
}
