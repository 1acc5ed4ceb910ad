using System;
using System.Threading;
using System.Diagnostics;
using Rennodex.Analytic31.CommonClasses.Properties;

namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Debounce on a dedicated lowest-priority background thread: the worker waits until Timeout ms
	/// have passed since the last call, then runs Execute with the latest parameter.
	/// </summary>
	public class AsyncRunerOld : IDisposable
	{
		private object _parameter;
		private readonly EventWaitHandle _event;
		private Thread _asyncThread;
		private readonly Stopwatch _stopwatch = new Stopwatch();
		private readonly object _lockObject = new object();
		/// <summary>
		/// Private sentinel; passing it as the parameter makes the worker loop exit.
		/// </summary>
		private readonly object _exit = new object();
		private bool _isExit;
		public bool Block { get; set; }

		/// <summary>
		/// Таймаут запуска асинхронного делегата
		/// </summary>
		public long Timeout{get;set;}

		/// <summary>
		/// Время последнего вызова
		/// </summary>
		private long _lastCall { get; set; }

		public AsyncRunerDelegate Execute { get; private set; }

		private void ReCreateThread()
		{
			if (!object.ReferenceEquals(_asyncThread, null))
				_asyncThread.Abort();
			

			_asyncThread = new Thread(AsyncProcedure);
			_asyncThread.IsBackground = true;
			_asyncThread.Priority = ThreadPriority.Lowest;
			_asyncThread.Name = "ChromatogramsCache.AsyncRuner";
			_asyncThread.Start();
		}

		public AsyncRunerOld(AsyncRunerDelegate execute)
		{
			_stopwatch.Start();
			Execute = execute;
			_event = new EventWaitHandle(false, EventResetMode.ManualReset);


			ReCreateThread();

			Timeout = 100;
		}

		public void Abort()
		{
			_asyncThread.Abort();
		}

		/// <summary>
		/// Получить текущее вермя таймера
		/// </summary>
		/// <returns></returns>
		private long GetCurTime()
		{
			if (!_stopwatch.IsRunning)
				_stopwatch.Start();

			return _stopwatch.ElapsedMilliseconds;
		}

		/// <summary>
		/// Добавить объект в очередь на запуск асинхронной обработки
		/// </summary>
		/// <param name="parameter"></param>
		public void AsyncExecute(object parameter)
		{
			// Если объект в закрытии - дальше никаких вызовов быть не может
			if (_isExit)
				return;

			// Является ли параметр маркером закрытия
			_isExit = object.ReferenceEquals(parameter, _exit);

			// Если объект в закрытии - но параметр не является маркером закрытия - значит блокируем вызов
			if (!_isExit && Block)
				return;

			lock (_lockObject)
			{
				_parameter = parameter;
				_lastCall = GetCurTime();
			}

			// Signalled outside the lock; the worker rechecks the elapsed time under the lock.
			_event.Set();
		}

		/// <summary>
		/// Отменить все задания
		/// </summary>
		public void Cancel()
		{
			lock (_lockObject)
			{
				_event.Reset();
			}
		}

		private void AsyncProcedure(object parameter)
		{
            // The event stays set while waiting out the timeout, so this loop spins until Timeout
            // ms elapse since the last call.
            while (_event.WaitOne())
            {
                object curParam;
                lock (_lockObject)
                {
                    curParam = _parameter;

                    // Exit leaves the loop without calling Execute.
                    if (object.ReferenceEquals(curParam, _exit))
                    {
                        break;
                    }
                    if (GetCurTime() - _lastCall < Timeout)
                    {
                        continue;
                    }

                    // Reset and clear under the lock so a call arriving during Execute sets the
                    // event again and is not lost.
                    _event.Reset();
                    _parameter = null;
                }

                // Execute runs outside the lock so new calls are not blocked by processing.
                Execute(curParam);
                curParam = null;
            }

			_event.Reset();
		}

		public void Dispose()
		{
			// Block drops ordinary calls, but the exit marker still passes because Block is only
			// checked for non-exit parameters.
			Block = true;
			AsyncExecute(_exit);
		}
	}
}
