/*
 * States are numbered from 0 in declaration order, from Initializing as 0 to Puging as 7.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    enum InstrumentState
    {
        Initializing,
        Ready,
        Run,
        Pressure,
        Diagnosis,
        Halt,
        Fault,
        Puging,
    }
}
