using System;
using System.IO;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// Link to a device. Open keeps the link up in the background: it connects, and after a drop
    /// or a failed attempt tries again every ReconnectInterval until Close.
    /// </summary>
    public abstract class Client
    {
        private readonly object _openSync = new object();
        private readonly object _linkSync = new object();
        private ManualResetEvent _stop;
        private IDisposable _link;
        private readonly Action<Client> _onConnected;

        protected Client()
        {
        }

        /// <summary>
        /// onConnected is called each time the link comes up, before Connected is raised.
        /// </summary>
        protected Client(Action<Client> onConnected)
        {
            _onConnected = onConnected;
        }

        /// <summary>
        /// Pause between connection attempts, in milliseconds.
        /// </summary>
        protected int ReconnectInterval { get; set; } = 1000;

        public abstract bool IsConnected { get; }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler ConnectionFailed;

        /// <summary>
        /// Raised by Close before the link is closed.
        /// </summary>
        public event EventHandler Disconnecting;

        public event ServerDataEventHandler DataReceived;
        public event ServerDataExEventHandler DataReceivedEx;
        public event Action<ArraySegment<byte>> DataReceived1;
        public event Action<Client, ArraySegment<byte>> DataReceived2;

        /// <summary>
        /// Starts keeping the link up; true once that runs (also when it already ran).
        /// </summary>
        public virtual bool Open()
        {
            lock (_openSync)
            {
                if (_stop != null)
                {
                    return true;
                }

                var stop = new ManualResetEvent(false);
                _stop = stop;
                new Thread(() => GuardConnection(stop)) { IsBackground = true, Name = GetType().Name + " " + this }.Start();
                new Thread(() => SendNeededData(stop)) { IsBackground = true, Name = GetType().Name + " data " + this }.Start();
                return true;
            }
        }

        public void Close()
        {
            lock (_openSync)
            {
                _stop?.Set();
                _stop = null;
            }

            Disconnecting?.Invoke(this, EventArgs.Empty);
            Disconnect();
        }

        public virtual void Write(byte[] data)
        {
            Write(new ArraySegment<byte>(data, 0, data.Length));
        }

        /// <summary>
        /// Data written while there is no link is dropped.
        /// </summary>
        public abstract void Write(ArraySegment<byte> data);

        /// <summary>
        /// One connection attempt; true when the link is up.
        /// </summary>
        /// <summary>
        /// One connection attempt; a client without a link of its own (one that hands on another
        /// client's) has nothing to connect.
        /// </summary>
        protected virtual bool Connect() => false;

        /// <summary>
        /// One connection attempt on the calling thread, with no reconnecting afterwards.
        /// </summary>
        public virtual bool OpenSync()
        {
            return IsConnected || Connect();
        }

        /// <summary>
        /// Drops the link; while Open is in force it is made again.
        /// </summary>
        public virtual void Refresh()
        {
            Disconnect();
        }

        protected virtual string GetConnectionInfo() => ToString();

        /// <summary>
        /// The current link (socket, port...), null when there is none.
        /// </summary>
        protected T GetLink<T>() where T : class
        {
            return _link as T;
        }

        protected void SetLink(IDisposable link)
        {
            lock (_linkSync)
            {
                _link = link;
            }
        }

        /// <summary>
        /// Closes the current link, if any, and raises Disconnected for it.
        /// </summary>
        protected void Disconnect()
        {
            Drop(_link);
        }

        /// <summary>
        /// Closes the link if it is still the current one; Disconnected is raised once per link.
        /// </summary>
        protected void Drop(IDisposable link)
        {
            lock (_linkSync)
            {
                if (link == null || !ReferenceEquals(link, _link))
                {
                    return;
                }

                _link = null;
            }

            try
            {
                link.Dispose();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"Closing {this} failed");
            }

            RaiseDisconnected();
        }

        /// <summary>
        /// Writes through the link, one write at a time; a failed write drops the link.
        /// </summary>
        protected void WriteTo(IDisposable link, Action write)
        {
            try
            {
                lock (link)
                {
                    write();
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"Writing to {this} failed");
                Drop(link);
            }
        }

        /// <summary>
        /// Asked about every millisecond while the link is up: what the handlers write into the
        /// stream is sent.
        /// </summary>
        public event ServerDataEventHandler NeedData;

        private void SendNeededData(ManualResetEvent stop)
        {
            var stream = new MemoryStream();
            while (!stop.WaitOne(1))
            {
                var handler = NeedData;
                if (handler == null || !IsConnected)
                {
                    continue;
                }

                try
                {
                    stream.SetLength(0);
                    handler(stream);
                    if (stream.Length > 0)
                    {
                        Write(new ArraySegment<byte>(stream.GetBuffer(), 0, (int)stream.Length));
                    }
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, $"Data for {this} failed");
                }
            }
        }

        private void GuardConnection(ManualResetEvent stop)
        {
            do
            {
                try
                {
                    if (!IsConnected && !stop.WaitOne(0))
                    {
                        if (!Connect())
                        {
                            RaiseConnectionFailed();
                        }
                        else if (stop.WaitOne(0))
                        {
                            // Close came while this attempt was under way.
                            Disconnect();
                        }
                    }
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, $"Connection to {this} failed");
                }
            }
            while (!stop.WaitOne(ReconnectInterval));
        }

        protected virtual void RaiseConnected()
        {
            _onConnected?.Invoke(this);
            Connected?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseDisconnected()
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseConnectionFailed()
        {
            ConnectionFailed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The segment is valid only during the handlers' call.
        /// </summary>
        protected void RaiseDataReceived1(ArraySegment<byte> data) => RaiseDataReceived(data);

        protected void RaiseDataReceived(ArraySegment<byte> data)
        {
            DataReceived1?.Invoke(data);
            DataReceived2?.Invoke(this, data);

            if (DataReceived != null)
            {
                DataReceived(new MemoryStream(data.Array, data.Offset, data.Count, false));
            }

            if (DataReceivedEx != null)
            {
                DataReceivedEx(this, new MemoryStream(data.Array, data.Offset, data.Count, false));
            }
        }
    }
}
