/*
 * Keeps only the latest requested action and runs it on a periodic timer tick. It also defines a
 * response holder whose two numbers start as NaN.
 */
using System;
using System.Threading;

namespace Rennodex.VirtualChromatograph.CALNOREN.RID9170
{
	class QueueProcessor
	{
		public void Process(Action action)
		{
			lock (this)
			{
				_lastAction = action;
			}
		}

		public QueueProcessor(int interval)
		{
			var timer = new Timer(Callback);
			_timer = timer;
			timer.Change(0, interval);
		}

		private void Callback(object state)
		{
			lock (this)
			{
				if (_lastAction == null)
				{
					return;
				}
				_lastAction();
				_lastAction = null;
			}
		}

		private Action _lastAction;

		/// <summary>
		/// Kept in a field so the timer stays referenced and keeps firing; the local variable alone
		/// could let it be collected.
		/// </summary>
		private readonly Timer _timer;
	}

	internal class StructResponse
	{
		
		public StructResponse()
		{
			Value1 = Double.NaN;
			Value2 = Double.NaN;
		}

		public double Value1{get; set;}

		public double Value2{get; set;}

		public string StrValue { get; set; }
	}
}
