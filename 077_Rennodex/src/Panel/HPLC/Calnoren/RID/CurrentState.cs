namespace Rennodex.Panel.HPLC.Calnoren.RID {
    /// <summary>   Values that represent CurrentState.  </summary>
    public enum CurrentState {
        /// <summary>   initializing.  </summary>
        Initializing = 0,
        /// <summary>   A binary constant representing the ready flag.  </summary>
        Ready = 1,
        /// <summary>   A binary constant representing the run flag.  </summary>
        Run = 2,
        /// <summary>   A binary constant representing the purge flag.  </summary>
        Purge = 3
    }
}
