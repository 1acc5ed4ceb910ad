using System;
using System.Threading;
using Rennodex.Analytic31.CommonClasses.Properties;
using System.Windows;

namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Debounces calls: each AsyncExecute restarts a one-shot timer, so only the last parameter
	/// within Timeout ms is processed.
	/// </summary>
	public class AsyncRuner : IDisposable
	{
		private Timer _timer;
		private readonly AsyncRunerDelegate _execute;
		private readonly bool _forceGui;

		/// <summary>
		/// Таймаут запуска асинхронного делегата в мс
		/// </summary>
		public long Timeout { get; set; }

		/// <summary>
		/// Входной объект
		/// </summary>
		private object Obj { get; set; }

		public bool IsStarted { get; private set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="execute">Делегат обработки</param>
		/// <param name="forceGui">Выполнять делегат в gui потоке</param>
		/// <param name="timeout"></param>
		public AsyncRuner(AsyncRunerDelegate execute, bool forceGui = false, long timeout = 100)
		{
			_timer = new System.Threading.Timer(TimerProc);
			_execute = execute;
			Timeout = timeout;
			_forceGui = forceGui;
		}

		/// <summary>
		/// Делегат таймера
		/// </summary>
		/// <param name="state"></param>
		private void TimerProc(object state)
		{
			// Cancel
			IsStarted = false;

			// When there is no current WPF application, the delegate is silently skipped.
			if (_forceGui)
			{
				// Если запущен Gui - выполняем обработку в Gui потоке
				var app = System.Windows.Application.Current;
				if (!object.ReferenceEquals(app, null))
					app.Dispatcher.Invoke(new Action(() => _execute(Obj)));
			}
			else
			{
				_execute(Obj);
			}
		}

		/// <summary>
		/// Добавить объект в очередь на запуск асинхронной обработки
		/// </summary>
		/// <param name="parameter"></param>
		public void AsyncExecute(object parameter)
		{
			// Start
			IsStarted = true;

			// Period 0 makes the timer fire once; repeated calls push the due time back.
			_timer.Change(Timeout, 0);
			// The parameter is stored after the timer is rearmed; with a zero Timeout the callback
			// may read the previous value.
			Obj = parameter;
		}

		public void Dispose()
		{
			// Stops any pending callback before disposal; after Dispose, AsyncExecute throws on
			// the null timer.
			_timer.Change(-1, 0);
            _timer.Dispose();
            _timer = null;
        }
	}
}
