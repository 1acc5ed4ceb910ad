/*
 * Declares a chromatograph command enum and a parameter-kind enum that puts Measured at zero, plus
 * interfaces for interruptible events and for events that fetch or hold Variable sequences.
 */
using System.Collections;

namespace Rennodex.Panel.SvcOps
{
    public enum ChromatorgaphCommand
    {
        None = 0,
        RunMethod,
        StartAnalysis,
        StopAnalysis,
        Cooling,
        Ignition,
        SaveConfig
    }

    public interface IInterruptibleEvent
    {
        void Interrupt();
    }

    public interface IVariableDependentEvent
    {
        event Func<IEnumerable<Variable>> OnGetValues;
    }

    public interface IVariablesContainerEvent
    {
        IEnumerable<Variable> GetVariables();
    }

    public enum ParamType
    {
        Measured,
        Assigned
    }
}
