/*
 * Moves log writing off the caller's thread. Write only enqueues a message, and a dedicated thread
 * started in the constructor drains the queue into the wrapped writer's Info. Dispose sets the
 * flag that ends the worker loop, and it disposes the wrapped writer when that writer is
 * IDisposable.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Rennodex.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.VirtualChromatograph.Helpers
{
    internal class AsyncLogWriter : IDisposable
    {
        private readonly ILogWriter _logWriter;
        private readonly ConcurrentQueue<string> _writeQueue = new ConcurrentQueue<string>();
        private bool _disposed;
        private readonly Thread _workThread;

        public AsyncLogWriter(ILogWriter logWriter, string id)
        {
            _logWriter = logWriter;
            _workThread = PanelThreadHelper.StartThread(Work, id ?? "");
        }

        private void Work()
        {
            // The loop polls instead of blocking: each pass empties the queue and then sleeps 1
            // ms.
            while (!_disposed)
            {
                string message;
                while (_writeQueue.TryDequeue(out message))
                {
                    _logWriter.Info(message);
                }
                Thread.Sleep(1);
            }
        }

        public void Write(string message)
        {
            _writeQueue.Enqueue(message);
        }

        public void Dispose()
        {
            _disposed = true;
          (_logWriter as IDisposable)?.Dispose();
        }
    }
}
