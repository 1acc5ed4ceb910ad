using System.ComponentModel;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common.Primitives
{
    /// <summary>Текущая стадия процесса анализа или состояние прибора</summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum InstrumentStage : int
    {
        /// <summary>
        /// Zero stays the default value; the rest number upward in declaration order, so inserting
        /// a member shifts every later value.
        /// </summary>
        Null = 0,
        Preparation,
        Waiting,        
        Firing,
        Ready,
        BlowingPreparation,
        Blowing,
        Economy,
        Cooling,
        Analysis,
        FatalError,
        MethodLaunching,
        AnalysisLaunching,
        WaitingPeriphery        
    }
}
