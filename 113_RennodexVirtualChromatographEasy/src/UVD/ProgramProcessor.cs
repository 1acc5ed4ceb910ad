/*
 * Replays a timed program: Start saves the items and restarts a stopwatch, each Check emits at
 * most one item whose Time in minutes has passed, and Stop emits item 0.
 */
using System;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
  class ProgramProcessor
  {
    public event Action<ProgramItem> OnProgramItem;
    ProgramItem[] _program;
    int _index;
    bool _started;
    readonly System.Diagnostics.Stopwatch _stopWatch = new System.Diagnostics.Stopwatch();

    public ProgramProcessor()
    {

    }

    public void Start(ProgramItem[] program)
    {
      _program = program;
      _stopWatch.Restart();
      _index = -1;
      // Check starts from index 1, since item 0 is only the state Stop restores; a program of one
      // item never runs.
      if (_program.Length < 2)
      {
        _started = false;
        return;
      }
      _index = 1;
      _started = true;
    }

    public void Stop()
    {
      _started = false;
      if(_program!=null && _program.Length>0)
        OnProgramItem?.Invoke(_program[0]);
    }

    public void Check()
    {
      if (_started)
      {
        if (_program.Length > _index)
        {
          if (_program[_index].Time <= _stopWatch.Elapsed.TotalMinutes)
          {
            OnProgramItem?.Invoke(_program[_index]);
            _index++;
          }
        }
      }
    }
  }
}
