/*
 * Steps through a timed list of items against a stopwatch: Start arms it from the second item,
 * each Check raises OnProgramItem for at most one item whose Time in minutes has passed, and Stop
 * raises the first item.
 */
using System;
using System.Diagnostics;

namespace Rennodex.Panel.HPLC.EasySep.UVD
{
	internal class ProgramItem
	{
		public double Time { get; set; }
		public ushort WaveLength { get; set; }
		public bool Zero { get; set; }
	}

	internal class ProgramProcessor
	{
		private ProgramItem[] _program;
		private int _index;
		private bool _started;
		private readonly Stopwatch _stopWatch = new();

		public event Action<ProgramItem> OnProgramItem;

		public void Start(ProgramItem[] program)
		{
			_program = program;
			_stopWatch.Restart();
			_index = -1;
			_started = false;
			if (_program.Length < 2) return;

			// Item 0 is never timed; fewer than two items leave Check idle.
			_index = 1;
			_started = true;
		}

		public void Stop()
		{
			_started = false;
			if (_program != null && _program.Length > 0) OnProgramItem?.Invoke(_program[0]);
		}

		public void Check()
		{
			if (!_started || _program.Length <= _index) return;
			if (_program[_index].Time > _stopWatch.Elapsed.TotalMinutes) return;

			OnProgramItem?.Invoke(_program[_index]);
			_index++;
		}
	}
}
