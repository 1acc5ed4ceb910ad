using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using System.Linq;
using System.Globalization;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    /// <summary>Класс предназначен для управления Thread-ами.</summary>
    public static class PanelThreadHelper
    {
        /// <summary>
        /// Culture given to every thread, pool item and timer started through this class; set from
        /// the first caller's thread.
        /// </summary>
        public static CultureInfo CultureInfo;

        private static Action<Action> _invoke;
        private static Action<Action> _beginInvoke;

        /// <summary>Вызов из метода Main основного потока.</summary>
        public static void InitDispatcher(Action<Action> invoke, Action<Action> beginInvoke)
        {
            _invoke = invoke;
            _beginInvoke = beginInvoke;

            HasDispatcher = true;
        }

        public static bool HasDispatcher { get; private set; }

        /// <summary>
        /// The first thread to touch this class becomes MainThread; IsGuiThread compares against
        /// it, so it must first be used on the GUI thread.
        /// </summary>
        static PanelThreadHelper()
        {
            _invoke = action => action();
            _beginInvoke = action => QueueUserWorkItem(action);   

            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            MainThread = Thread.CurrentThread;
            KnownThreads = new ConcurrentDictionary<Thread, bool>();
            // Twice the processor count, but at least 16, so queued work starts without the pool's
            // slow thread injection.
            var MinThreads = Math.Max(Environment.ProcessorCount, 8) * 2;
            var MinCompletion = Math.Max(Environment.ProcessorCount, 8) * 2;
            ThreadPool.SetMinThreads(MinThreads, MinCompletion);
            CultureInfo = Thread.CurrentThread.CurrentCulture;
        }

        public static void SetCulture(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        /// <summary>
        /// Добавляет задачу на выполнение в пул потоков. Выполнение начинается почти немедленно.
        /// </summary>
        /// <param name="item">действие на вызов</param>
        /// <returns>признак очереди</returns>
        public static bool QueueUserWorkItem(Action item)
        {
            return ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    var thread = Thread.CurrentThread;
                    // Pool threads are reused, so the culture is reset on every item rather than
                    // once.
                    thread.CurrentUICulture = thread.CurrentCulture = CultureInfo;
                    KnownThreads[thread] = true;
                    // When the pool item runs on the main thread, it is requeued so that item
                    // never runs on the GUI thread.
                    if (IsGuiThread())
                    {
                        QueueUserWorkItem(item);
                        return;  // если запустились в основном потоке, то ставим обработку в очередь и завершаемся
                    }
                    item();
                }
                catch (Exception e)
                {
                    OnError(e);
                }
            });
        }

        private static readonly int MainThreadId;

        /// <summary>
        /// Проверка принадлежности вызова потоку.
        /// </summary>
        /// <returns>true - если это GUI-поток, false - если рабочий.</returns>
        public static bool IsGuiThread()
        {
            return Thread.CurrentThread.ManagedThreadId == MainThreadId;
        }

        /// <summary>
        /// Создаёт выделенный thread. Поток будет завершён автоматически при выходе приложения в случае isBackGround == true, в противном случае можно дождаться завершения своими силами с помощью метода thread.Join().
        /// </summary>
        /// <param name="action">действие ThreadStart на выполнения в потоке</param>
        /// <param name="name">имя потока</param>
        /// <param name="isBackGround">true - поток работает только пока есть работающие программные потоки. В противном случае (false) его нужно закрывать самостоятельно.</param>
        /// <returns></returns>
        public static Thread StartThread(ThreadStart action, String name = "", Boolean isBackGround = true, ApartmentState apartmentState = ApartmentState.Unknown)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    OnError(e);
                }
            })
            {
                IsBackground = isBackGround,
                Name = name,
                CurrentCulture = CultureInfo,
                CurrentUICulture = CultureInfo
            };
            // Registered before Start, so the thread is known even if it finishes at once.
            KnownThreads[thread] = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Выполняет вызов действия в главном потоке напрямую или через диспетчер. 
        /// </summary>
        /// <param name="action">действие Action на вызов в главном потоке</param>
        public static void Invoke(Action action) => _invoke(() => { try { action(); } catch (Exception e) { OnError(e); } });

        /// <summary>
        /// Unlike Invoke, exceptions are not caught and reach the caller or dispatcher.
        /// </summary>
        public static void InvokeEx(Action action) => _invoke(action);

        public static void BeginInvoke(Action action) => _beginInvoke(() => { try { action(); } catch (Exception e) { OnError(e); } });

        public static Action<Exception> ErrorLogger { private get; set; }

        private static void OnError(Exception exception)
        {
            // With no logger set, errors caught by these wrappers are dropped.
            if (ErrorLogger == null) return;

            ErrorLogger(exception);
        }

        /// <summary>
        /// Запускает пользовательское действие action периодически, каждые interval миллисекунд
        /// Запуск происходит в отдельном системном потоке.
        /// </summary>
        /// <param name="action">действие Action на вызов</param>
        /// <param name="interval">интервал в миллисекундах между вызовами</param>
        /// <param name="dueTime">задержка перед первым запуском</param>
        /// <returns>Ссылка на запущенный таймер</returns>
        public static Timer LaunchTimer(Action action, Int32 interval, Int32 dueTime = 0)
        {
            var timer = new Timer(state =>
            {
                try
                {
                    SetCurrentThreadCulture();
                    action();
                }
                catch (Exception e)
                {
                    OnError(e);
                }
            });
            // The callback is set up before Change arms it, so the first tick runs action on a
            // thread whose culture is already set.
            timer.Change(dueTime, interval);
            return timer;
        }

        /// <summary>
        /// Создает таймер но не запускает его, для запуска здесь же необходимо вызвать метод:
        /// Timer timer = CreateTimer(action);
        /// timer.Change(0, 100);
        /// </summary>
        /// <param name="action">действие Action на вызов</param>
        /// <returns>Таймер ожидающий запуска </returns>
        public static Timer CreateTimer(Action action) => new Timer(state => { try { action(); } catch (Exception e) { OnError(e); } });

        /// <summary>Устанавливает локальную культуру потоку в совпадении с главным потоком.</summary>
        public static void AdjustCurrentThreadCulture()
        {
            SetCurrentThreadCulture();
        }

        public static void SetCurrentThreadCulture(CultureInfo culture = null)
        {
            var thread = Thread.CurrentThread;
            KnownThreads[thread] = true;
            thread.CurrentCulture = culture ?? CultureInfo;
            thread.CurrentUICulture = culture ?? CultureInfo;
        }

        public static readonly Thread MainThread;

        /// <summary>
        /// Threads are added but never removed, so finished threads stay listed; the bool value is
        /// unused.
        /// </summary>
        private static readonly ConcurrentDictionary<Thread, bool> KnownThreads;

        public static IEnumerable<Thread> GetKnownThreads()
        {
            return KnownThreads.Keys;
        }
    }
}
