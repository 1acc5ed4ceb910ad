/*
 * Times a block from construction to disposal and reports the elapsed time, the number of
 * generation-0 collections in between and an optional label, e.g. "00:00:01.2000000 (GCs=3) Load".
 */
using System;
using System.Diagnostics;

namespace Rennodex.Logger.Helpers
{
	public class OperationTimer : IDisposable
	{
		private readonly Stopwatch _startTime;
		private readonly int _garbageCollectionCount;
		private readonly Action<string> _output;
		private readonly string _label;

		private static Action<string> _defaultOutput = Console.WriteLine;

		public static Action<string> DefaultOutput
		{
			get => _defaultOutput;
			set => _defaultOutput = value;
		}

		public OperationTimer(Action<string> output = null, string label = null)
		{
			// The output is captured here, so later changes to DefaultOutput do not affect
			// existing timers.
			_output   = output ?? DefaultOutput;
			_label    = label;
			// A full collection and a finalizer wait before the start keep earlier garbage out of
			// the measured time and count.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			_garbageCollectionCount = GC.CollectionCount(0);
			_startTime = Stopwatch.StartNew();
		}

		public OperationTimer(string label) : this(null, label)
		{
		}

		void IDisposable.Dispose()
		{
			_output($"{_startTime.Elapsed} (GCs={GC.CollectionCount(0) - _garbageCollectionCount}) {_label}");
		}
	}
}
