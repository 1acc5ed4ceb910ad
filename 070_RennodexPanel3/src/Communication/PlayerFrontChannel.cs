/*
 * Exposes the log player to front-end clients over SignalR. Each invocable method acts on the
 * player supplied by PanelActivator and answers with a freshly built state proxy, while a thread
 * started by the static constructor pushes state and frame batches to all clients. The constructor
 * hands the injected hub context to HC<PlayerFrontChannel>.Context, which that thread reads back
 * on each tick. Times cross the boundary as invariant-culture strings in TimeFormat.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Rennodex.Panel3.Model;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.GCEmulator.Communication;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Канал связи с фронтом плеера журнала. Фоновый поток рассылает подключенным клиентам
    /// состояние плеера и новые кадры.
    /// </summary>
    public class PlayerFrontChannel : Hub
    {
        /// <summary>
        /// Milliseconds slept between broadcast ticks. With FramesPerUpdate at 60, at most 60
        /// frames go out per 250 ms, which is 240 frames per second.
        /// </summary>
        private const int UpdateInterval = 250;

        /// <summary>
        /// Кадров за один раз
        /// </summary>
        private const int FramesPerUpdate = 60;

        /// <summary>
        /// Формат времени на границе с фронтом
        /// </summary>
        public const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        /// <summary>
        /// Changed only through Interlocked in the connection hooks. Work skips a tick whenever it
        /// is zero or below.
        /// </summary>
        private static int _clientsCount;

        /// <summary>
        /// Номер последнего кадра, ушедшего на фронт
        /// </summary>
        private static long _lastFrame;

        public PlayerFrontChannel(IHubContext<PlayerFrontChannel> hubContext)
        {
            HC<PlayerFrontChannel>.Context = hubContext;
        }

        static PlayerFrontChannel()
        {
            PanelThreadHelper.StartThread(Work, nameof(PlayerFrontChannel), true, ApartmentState.Unknown);
        }

        /// <summary>
        /// Read anew on every access and may be null. In that case callers do nothing and return a
        /// null state or an empty array.
        /// </summary>
        private static LogPlayer Player => PanelActivator.Player;

        public PlayerStateProxy GetState()
        {
            return ToProxy(Player);
        }

        public PlayerFrameProxy[] GetFrames()
        {
            // Always asks from sequence 0 and leaves _lastFrame alone, so a client fetching the
            // opening batch does not move the broadcast position.
            return Player?.GetFrames(0, FramesPerUpdate).Select(ToProxy).ToArray() ?? Array.Empty<PlayerFrameProxy>();
        }

        public PlayerActivityProxy[] GetActivity(double bucketSeconds)
        {
            return Player?.GetActivity(bucketSeconds).Select(a => new PlayerActivityProxy
            {
                Start = Format(a.Start),
                BucketSeconds = a.BucketSeconds,
                Buckets = a.Buckets
            }).ToArray() ?? Array.Empty<PlayerActivityProxy>();
        }

        public PlayerStateProxy Play()
        {
            Player?.Play();
            return GetState();
        }

        public PlayerStateProxy Pause()
        {
            Player?.Pause();
            return GetState();
        }

        public PlayerStateProxy Stop()
        {
            Player?.Stop();
            return GetState();
        }

        public PlayerStateProxy Seek(string time)
        {
            // A time that fails to parse leaves the player untouched, and the client still gets
            // the current state back.
            if (TryParse(time, out var value)) Player?.Seek(value);
            return GetState();
        }

        public PlayerStateProxy SetStart(string time)
        {
            if (TryParse(time, out var value)) Player?.SetStart(value);
            return GetState();
        }

        public PlayerStateProxy SetRange(string start, string end)
        {
            // Both bounds must parse or the range stays as it is. If start fails, end is never
            // parsed.
            if (TryParse(start, out var startValue) && TryParse(end, out var endValue))
                Player?.SetRange(startValue, endValue);
            return GetState();
        }

        /// <summary>
        /// Пустой аргумент сбрасывает конец
        /// </summary>
        public PlayerStateProxy SetEnd(string time)
        {
            if (string.IsNullOrEmpty(time)) Player?.SetEnd(null);
            else if (TryParse(time, out var value)) Player?.SetEnd(value);
            return GetState();
        }

        public PlayerStateProxy SetSpeed(double speed)
        {
            Player?.SetSpeed(speed);
            return GetState();
        }

        public PlayerStateProxy SetLoop(bool loop)
        {
            Player?.SetLoop(loop);
            return GetState();
        }

        public override Task OnConnectedAsync()
        {
            Interlocked.Increment(ref _clientsCount);
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            Interlocked.Decrement(ref _clientsCount);
            return base.OnDisconnectedAsync(exception);
        }

        private static void Work()
        {
            while (true)
            {
                Thread.Sleep(UpdateInterval);
                try
                {
                    var player = Player;
                    var context = HC<PlayerFrontChannel>.Context;
                    if (_clientsCount <= 0 || player == null || context == null) continue;

                    context.Clients.All.SendAsync("StateChanged", ToProxy(player));

                    // _lastFrame is one static mark shared by all clients, so a client that joins
                    // late receives only frames after it.
                    var frames = player.GetFrames(_lastFrame, FramesPerUpdate);
                    if (frames.Length == 0) continue;
                    // With no frames the mark stays put. Otherwise it moves to the last frame's
                    // Seq; for example, a batch ending at Seq 160 makes the next tick ask from
                    // 160.
                    _lastFrame = frames[^1].Seq;
                    context.Clients.All.SendAsync("Frames", frames.Select(ToProxy).ToArray());
                }
                catch (Exception e)
                {
                    // The failure is logged and the loop goes on to the next tick, so one failing
                    // tick does not stop the thread.
                    EventsLogger.Error(nameof(PlayerFrontChannel), e, "{2B7D4E91-5A3C-4F68-8E12-9C0A6D3F7B54}");
                }
            }
        }

        private static PlayerStateProxy ToProxy(LogPlayer player)
        {
            // A null player yields a null state, which GetState and every control method then
            // return.
            if (player == null) return null;
            // Segments and clients are rebuilt as new lists on each call. ConnectedAt uses the
            // sortable "s" format without milliseconds, unlike the other times.
            return new PlayerStateProxy
            {
                State = player.State.ToString(),
                Position = Format(player.Position),
                Start = Format(player.Start),
                End = player.End.HasValue ? Format(player.End.Value) : null,
                Speed = player.Speed,
                Loop = player.Loop,
                Type = player.Log.Type,
                Address = player.Log.Address,
                Profile = player.Log.Profile,
                Port = player.Port,
                Segments = player.GetSegments().Select(l => new PlayerSegmentProxy
                {
                    Start = Format(l.Start),
                    End = Format(l.End)
                }).ToList(),
                Clients = player.Clients.Select(c => new EmulatorClientProxy
                {
                    Address = c.Address,
                    ConnectedAt = c.ConnectedAt.ToString("s")
                }).ToList(),
                SentBytes = player.SentBytes,
                SentPortions = player.SentPortions
            };
        }

        private static PlayerFrameProxy ToProxy(LogPlayerFrame frame)
        {
            return new PlayerFrameProxy
            {
                Seq = frame.Seq,
                Time = Format(frame.Time),
                Length = frame.Length,
                Text = frame.Text
            };
        }

        /// <summary>
        /// Invariant culture keeps separators independent of the server locale. The pattern carries
        /// no zone, so TryParse reads such strings back as unspecified-kind times with millisecond
        /// precision.
        /// </summary>
        private static string Format(DateTime time) => time.ToString(TimeFormat, CultureInfo.InvariantCulture);

        private static bool TryParse(string time, out DateTime value) =>
            DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
    }
}
