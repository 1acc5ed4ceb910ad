/*
 * Holds the short and long tokens, obtains them by login, key access or refresh, and keeps them
 * current from a background loop. The constructor registers FillHeaders with BaseClient, so every
 * Send carries the short token, plus the long token when a request is flagged for it. Each
 * successful login, access or refresh stores tokens and lifetimes from response headers and
 * restarts the shared stopwatch. The loop reads that stopwatch to wait 120 seconds between
 * refreshes, and reads _state to pause or exit.
 */
using Analytic4.Client.Auth;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Analytic4.DBClient.Auth;

/// <summary>
/// Idle keeps the loop spinning without refreshing, Refresh lets it refresh when due, and Exit
/// makes it leave.
/// </summary>
enum WorkerState
{
    Idle,
    Refresh,
    Exit
}

public class AuthClient : BaseClient, IDisposable
{
    const string login = "login";
    const string login_by_key = "access";
    const string refresh = "refresh";
    const string confirm = "confirm";

    const string ShortHeader = "Authorization";
    const string ShortHeaderTtl = "Authorization-Ttl";

    const string LongHeader = "Refresh-Token";
    const string LongHeaderTtl = "Refresh-Token-Ttl";

    WorkerState _state;

    public string LongToken { get; set; }
    public string LongTokenTtl { get; set; }

    public string ShortToken { get; set; }
    public string ShortTokenTtl { get; set; }

    // Refresh time interval
    const double refreshIntervalSec = 2 * 60;

    public event Action<Response<A4User>> OnErrorRefresh;
    public event Action<Response<Empty>> OnErrorConfirm;

    public bool IsRefreshActive { get; private set; }

    /// <summary>
    /// Measures time since its last restart, and every stored token update restarts it.
    /// </summary>
    private Stopwatch _sw = Stopwatch.StartNew();

    public AuthClient()
    {
        SetSetupHeaders(reqArg => FillHeaders(reqArg));
        IsRefreshActive = false;
    }

    public Response<A4User> Login(string login, string password)
    {
        var res = Send<A4User>(ReqArg.Post(AuthClient.login).AddPayload(new LoginObj(login, password)));
        if (res.IsSuccessful)
        {
            StoreTokensFromHeaders(res);
        }

        return res;
    }

    public Response<A4User> Access()
    {
        var res = Send<A4User>(ReqArg.Post(login_by_key));
        if (res.IsSuccessful)
        {
            StoreTokensFromHeaders(res);
        }

        return res;
    }

    public A4User AccessEx(string token)
    {
        // The given token is added before Send runs FillHeaders, and AddHeader keeps the first
        // value for a name, so this token is sent instead of ShortToken.
        var res = Send<Empty>(ReqArg.Get("parse").AddHeader(ShortHeader, token));

        // Returns null on any web failure or when the X-User header is missing or empty; otherwise
        // that header's text is deserialized as the user.
        if (res.HasException)
            return null;

        res.ResponceHeaders.TryGetValue("X-User", out var user);

        if (string.IsNullOrEmpty(user)) 
            return null;
        
        return JavaSerializer.DeserializeFromString<A4User>(user);
    }

    Response<A4User> InternalUpdateShortByLong(string longToken = null)
    {
        // SetNeedLongHeader makes FillHeaders add LongToken, but an explicit longToken added here
        // is kept over it because the first value for a header name wins.
        var arg = ReqArg.Post(refresh).SetNeedLongHeader();

        if (!string.IsNullOrEmpty(longToken))
        {
            arg.AddHeader(LongHeader, longToken);
        }

        var res = Send<A4User>(arg);

        if (res.IsSuccessful)
        {
            StoreTokensFromHeaders(res);
        }
        else
        {
            OnErrorRefresh?.Invoke(res);
        }

        return res;
    }

    public Response<A4User> UpdateShortByLong(string longToken)
    {
        // Idle stops the background loop from refreshing at the same time. The restart pushes its
        // next refresh 120 s out even if this refresh failed, and the earlier state, including
        // Exit, is then restored.
        var savedState = _state;
        _state = WorkerState.Idle;
        var res = InternalUpdateShortByLong(longToken);
        _sw.Restart();
        _state = savedState;
        return res;
    }

    public Response<Empty> ConfirmLong(string longToken = null)
    {
        var arg = ReqArg.Post(confirm).SetNeedLongHeader();

        if (!string.IsNullOrEmpty(longToken))
        {
            arg.AddHeader(LongHeader, longToken);
        }

        var ans = Send<Empty>(arg);

        if (!ans.IsSuccessful)
            OnErrorConfirm?.Invoke(ans);

        return ans;
    }

    /// <summary>
    /// Each call starts its own worker with its own step counter. The loop polls every 100 ms and
    /// acts only in Refresh, after more than refreshIntervalSec * 1000 = 120000 ms on the
    /// stopwatch.
    /// </summary>
    public void StartBackgroundWorker()
    {
        var worker = new BackgroundWorker();
        _state = WorkerState.Refresh;

        // 0 means refresh and then confirm; 1 means the refresh worked but the confirmation is
        // still owed.
        int state = 0;
        worker.DoWork += (sender, args) =>
        {
            IsRefreshActive = true;
            while (true)
            {
                if (_state == WorkerState.Exit)
                {
                    break;
                }

                if (_state == WorkerState.Refresh && _sw.ElapsedMilliseconds > (refreshIntervalSec * 1000))
                {
                    var next = state;
                    // A successful refresh restarts the stopwatch inside StoreTokensFromHeaders.
                    // If the confirm then fails, state becomes 1, so only the confirm is retried
                    // after another 120 s, and then about every 100 ms while it keeps failing,
                    // because nothing restarts the stopwatch. A failed refresh leaves state at 0
                    // and the stopwatch untouched, so it is retried roughly every 100 ms.
                    switch (state)
                    {
                        case 0:
                            var ans = InternalUpdateShortByLong();
                            if (ans.IsSuccessful)
                            {
                                next = 1;
                                // Try to make confirmation
                                if (ConfirmLong().IsSuccessful)
                                {
                                    next = 0;
                                }
                            }
                            break;

                        case 1:
                            // Try to calm down server with confirmation request
                            if (ConfirmLong().IsSuccessful)
                            {
                                next = 0;
                            }
                            break;
                    }
                    state = next;
                    if (state == 0)
                    {
                        _sw.Restart();
                    }
                }

                // Small interval to prevent full CPU loading
                Thread.Sleep(100);
            }
            IsRefreshActive = false;
        };
        worker.RunWorkerAsync();
    }

    /// <summary>
    /// The loop sees Exit on its next pass, after any request in progress and the 100 ms sleep.
    /// </summary>
    public void StopBackgroundWorker()
    {
        _state = WorkerState.Exit;
    }

    /// <summary>
    /// Only headers present in the response overwrite stored values; missing ones keep the old
    /// token or lifetime.
    /// </summary>
    private void StoreTokensFromHeaders<T>(Response<T> resp)
    {
        string value;

        if (resp.ResponceHeaders.TryGetValue(ShortHeader, out value))
            ShortToken = value;

        if (resp.ResponceHeaders.TryGetValue(LongHeader, out value))
            LongToken = value;

        if (resp.ResponceHeaders.TryGetValue(ShortHeaderTtl, out value))
            ShortTokenTtl = value;

        if (resp.ResponceHeaders.TryGetValue(LongHeaderTtl, out value))
            LongTokenTtl = value;

        _sw.Restart();
    }

    public ReqArg FillHeaders(ReqArg arg)
    {
        // The short token is added to every request, and the long token only to requests flagged
        // with SetNeedLongHeader.
        if (arg.NeedLongHeander)
            arg.AddHeader(LongHeader, LongToken);

        arg.AddHeader(ShortHeader, ShortToken);

        return arg;
    }

    public void Dispose()
    {
        _state = WorkerState.Exit;
    }

    /// <summary>
    /// Pauses refreshing without ending the loop, so IsRefreshActive keeps its value.
    /// </summary>
    public void StopRefresh()
    {
        _state = WorkerState.Idle;
    }
}
