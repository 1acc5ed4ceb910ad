/*
 * Enumerates analysis stages and instrument states as int values. Conversion to and from text goes
 * through ResourceEnumConverter.
 */
using System.ComponentModel;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common.Primitives
{
    /// <summary>Текущая стадия процесса анализа или состояние прибора</summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum InstrumentStage : int
    {
        /// <summary>
        /// Later members take consecutive values in declaration order, so Ready is 4 and READY is
        /// 48. Inserting a member shifts every number after it.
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
        WaitingPeriphery,
        Analyz,
        BreakOk,
        Corrupted,
        Delay,
        Done,
        EndBreak,
        Ended,
        Error,
        EvaporatorFault,
        Fault,
        Heating,
        Idle,
        IDLING,
        InAnalysis,
        Initialization,
        InProgress,
        Locked,
        MEASURING,
        None,
        NotConnected,
        NotReady,
        Off,
        Ok,
        OnAnalysis,
        PostAnalysis,
        PostRun,
        PreAnalyz,
        Prepare,
        Preparing,
        PreparingToAnalysis,
        PreStop,
        ProcessingNonRealtime,
        Pulse,
        Purge,
        READY,
        ReadyToAnalysis,
        ReadyToWork,
        Run,
        RunningSampleMeasurement,
        Sample,
        StandBy,
        /// <summary>
        /// Standby is an alias with StandBy's value, 54, and Start continues from it at 55.
        /// </summary>
        Standby = StandBy,
        Start,
        Started,
        STARTING,
        Stop,
        Undefined,
        Wait,
        WaitAnalysis,
        WaitingForExternalStart,
        WarmUp,
        Warning
    }
}
