/*
 * Provides two debouncers that run a delegate once a burst of AsyncExecute calls has been quiet
 * for Timeout milliseconds, passing the most recent parameter. AsyncRunerOld uses a dedicated
 * low-priority background thread that waits on a manual-reset event and checks a stopwatch
 * timestamp shared under a lock. AsyncRuner instead restarts a one-shot System.Threading.Timer on
 * every call.
 */
using System;
using System.Threading;

namespace Rennodex.Analytic31.CommonClasses.UI {
  public delegate void AsyncRunerDelegate(object value);

  public class AsyncRunerOld : IDisposable {
    private object _parameter;
    private readonly EventWaitHandle _event;
    private Thread _asyncThread;
    private bool _isExit = false;
    public bool Block { get; set; } = false;
    public long Timeout { get; set; }
    private long _lastCall { get; set; } = 0;
    public AsyncRunerDelegate Execute { get; private set; }

    private void ReCreateThread() {
      if (_asyncThread != null)
        _asyncThread.Abort();
      _asyncThread = new Thread(AsyncProcedure) {
        IsBackground = true,
        Priority = ThreadPriority.Lowest,
        Name = "ChromatogramsCache.AsyncRuner"
      };
      _asyncThread.Start();
    }
    private readonly System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();
    private readonly object _lockObject = new object();
    private readonly object _exit = new object();
    public AsyncRunerOld(AsyncRunerDelegate execute) {
      _stopwatch.Start();
      Execute = execute;
      _event = new EventWaitHandle(false, EventResetMode.ManualReset);
      ReCreateThread();
      Timeout = 100;
    }
    public void Abort() {
      _asyncThread.Abort();
    }
    private long GetCurTime() {
      if (!_stopwatch.IsRunning)
        _stopwatch.Start();
      return _stopwatch.ElapsedMilliseconds;
    }
    public void AsyncExecute(object parameter) {
      if(_isExit)
        return;
      // Once the private _exit sentinel arrives, _isExit stays true and the check above drops
      // every later call.
      _isExit = parameter == _exit;
      // Block drops ordinary calls but lets the sentinel through, so Dispose can set Block and
      // still stop the worker.
      if (!_isExit && Block)
        return;
      lock (_lockObject) {
        _parameter = parameter;
        _lastCall = GetCurTime();
      }
      _event.Set();
    }
    public void Cancel() {
      lock (_lockObject) {
        _event.Reset();
      }
    }
    private void AsyncProcedure(object parameter) {
      while (_event.WaitOne()) {
        object prm;
        lock (_lockObject) {
          prm = _parameter;
          if (prm == _exit)
            break;
          // The event stays set, so continue makes WaitOne return at once and the worker polls
          // until the calls go quiet. With Timeout 100 and calls at 0 and 60 ms, Execute runs at
          // 160 ms or later with the second parameter.
          if (GetCurTime() - _lastCall < Timeout)
            continue;
          // Resetting inside the lock means a call arriving after this point sets the event again
          // and is not lost.
          _event.Reset();
          _parameter = null;
        }
        Execute(prm);
        prm = null;
      }
      _event.Reset();
    }
    public void Dispose() {
      Block = true;
      AsyncExecute(_exit);
    }
  }

  public class AsyncRuner: IDisposable {
    private Timer _timer;
    private readonly AsyncRunerDelegate _execute;
    private readonly bool _forceGui;
    public long Timeout { get; set; }
    private object Obj { get; set; }
    public bool IsStarted { get; private set; }
    public AsyncRuner(AsyncRunerDelegate execute, bool forceGui = false, long timeout = 100) {
      _timer = new Timer(TimerProc);
      _execute = execute;
      Timeout = timeout;
      _forceGui = forceGui;
    }

    private void TimerProc(object state) {
      IsStarted = false;
      _execute.Invoke(Obj);
    }

    public void AsyncExecute(object parameter) {
      IsStarted = true;
      // A due time of Timeout with period 0 fires once, and each call pushes the due time back.
      // Calls at 0 and 50 ms with Timeout 100 give one run at about 150 ms.
      _timer.Change(Timeout, 0);
      Obj = parameter;
    }

    public void Dispose() {
      // A due time of -1 stops the timer before it is disposed.
      _timer.Change(-1, 0);
      _timer.Dispose();
      _timer = null;
    }

  }
}
