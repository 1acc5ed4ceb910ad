/*
 * Keeps one AuthClient per auth URL logged in by renewing its short token from the long token on a
 * background thread, and offers static one-shot helpers for refreshing, parsing and external
 * login. The constructor restores an encrypted long token saved per URL in the aggregator profile
 * storage, then starts the loop in Refresh, which on each pass decides from the stopwatch and the
 * token lifetime whether a renewal is due. A successful renewal sets the static User shared by all
 * instances, restarts the stopwatch, raises OnRefreshed and saves the token again. The client's
 * refresh-error event can force an early renewal by zeroing the lifetime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Analytic4.Client.Auth;
using Analytic4.DBClient;
using Analytic4.DBClient.Auth;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class AuthClientWrapper
    {
        private readonly string _authUrl;
        private readonly AuthClient _authClient;
        private readonly Stopwatch _stopWatch;
        private Thread _refreshWorker;
        /// <summary>
        /// Long token lifetime in seconds as last reported by the server; it is 0 until the first
        /// renewal, which makes the first pass of Refresh renew at once.
        /// </summary>
        private double _ttl;
        private const string TokenEncryptKey = "<token-encryption-key>";
        private const string TokenStorageKey = "{8AEF8BBD-A3D0-4606-8E87-45671839B326}";
        private string _lastToken;
        /// <summary>
        /// Used as the seconds between passes of Refresh, as the divisor of the early-renewal
        /// margin, and as the number of token characters written to logs.
        /// </summary>
        private const int RefreshInterval = 10;

        /// <summary>
        /// When false, tokens are neither restored at construction nor saved, for every instance.
        /// </summary>
        public static bool UseStorage { get; set; } = true;

        public event Action<AuthClientWrapper> OnRefreshed;

        internal AuthClientWrapper(string authUrl)
        {
            _authUrl = authUrl;
            _authClient = new AuthClient();
            _authClient.SetupUrl(authUrl);


            _authClient.OnErrorRefresh += ClientShortTokenRefreshError;

            _stopWatch = new Stopwatch();
            _stopWatch.Start();
            // The token is restored before the worker starts so that its first pass already has a
            // long token to renew.
            RestoreToken(authUrl);
            _refreshWorker = PanelThreadHelper.StartThread(Refresh, "AuthClientWrapper");
        }

        /// <summary>
        /// Renews a short token from the given long token on a fresh client and then confirms the
        /// long token; returns the client with the user, or a default pair with both parts null
        /// when the call returns nothing, fails, or confirmation fails. The client's own background
        /// worker is stopped and awaited with a timeout of 1000 first, so it does not renew in
        /// parallel with this call.
        /// </summary>
        public static KeyValuePair<AuthClient, A4User> RefreshToken(string sourceToken, string authUrl)
        {
            var authClient = new AuthClient {LongToken = sourceToken};

            var s = new StringBuilder();
            s.AppendLine();
            s.AppendLine("	Обновление токенов");
            s.AppendLine($"	Url: {authUrl}");
            // Only the first 10 characters of the token are logged.
            s.AppendLine($"	Token: {new string((sourceToken ?? string.Empty).Take(RefreshInterval).ToArray())}");
            EventsLogger.Info("AuthClientWrapper", s.ToString());

           

            authClient.SetupUrl(authUrl);
            authClient.StopBackgroundWorker();
            WaitHelper.Wait(()=>!authClient.IsRefreshActive, 1000);
            var r =  authClient.UpdateShortByLong(sourceToken);

            if (r == null)
            {
                return default;
            }

            if (r.HasException)
            {
                EventsLogger.Error("AuthClientWrapper", new Exception(r.WebException.Message));
                return default;
            }

            if (!Confirm(authClient))
            {
                return default;
            }

            return new KeyValuePair<AuthClient, A4User>(authClient, r.item);
        }

        /// <summary>
        /// Resolves the user for a long token with a throwaway client that is disposed on return.
        /// </summary>
        public static A4User Parse(string authUrl, string token)
        {
            using (var authClient  = new AuthClient() {LongToken = token})
            { 
                authClient.SetupUrl(authUrl);
                authClient.StopBackgroundWorker();
                WaitHelper.Wait(()=>!authClient.IsRefreshActive, 1000);
                return authClient.AccessEx(token);
            }
        }

        /// <summary>
        /// Logs in with a short token alone, without setting a URL; a missing or failed response
        /// yields a default pair with both parts null.
        /// </summary>
        public static KeyValuePair<AuthClient, A4User> LoginExternal(string shortToken)
        {
            var authClient = new AuthClient();

            authClient.ShortToken = shortToken;

            var r = authClient.Access();

            if (r == null)
            {
                return default;
            }

            if (r.HasException)
            {
                EventsLogger.Error("AuthClientWrapper", new Exception(r.WebException.Message ?? ""));
                return default;
            }

            return new KeyValuePair<AuthClient, A4User>(authClient, r.item);
        }

        /// <summary>
        /// Sets the short token on the wrapped client and calls Access; the result is not checked.
        /// </summary>
        public void Login(string accessToken)
        {
            _authClient.ShortToken = accessToken;
            _authClient.Access();
        }

        private void ClientShortTokenRefreshError(Response<A4User> response)
        {
            if (!response.HasException)
            {
                return;
            }

            // Unauthorized zeroes the lifetime, so the next pass of Refresh finds the renewal due
            // regardless of the stopwatch.
            if (response.Status == HttpStatusCode.Unauthorized)
            {
                _ttl = 0;
            }

            EventsLogger.Error(this, new Exception(response.WebException.Message + " URL: " + _authUrl), "{FD55415B-EABA-40A1-AEDF-DF9712D722B6}");
        }

        private void Refresh()
        {
            while (true)
            {
                try
                {
                    // Renewal is due once elapsed seconds exceed 90% of the lifetime: with _ttl
                    // 3600 the margin is 360, so renewal happens after 3240 seconds; with _ttl 0
                    // it happens on any pass.
                    if (_ttl < _stopWatch.Elapsed.TotalSeconds + _ttl / RefreshInterval)
                    {
                        if (string.IsNullOrEmpty(_authClient.LongToken))
                        {
                            // Without a long token there is nothing to renew; the finally block
                            // still adds its 10 second pause after this 10 millisecond sleep.
                            Thread.Sleep(RefreshInterval);
                            continue;
                        }

                        var s = new StringBuilder();
                        s.AppendLine();
                        s.AppendLine("	Обновление токенов");
                        s.AppendLine($"	Url: {_authUrl}");
                        s.AppendLine($"	Token: {new string((_authClient.LongToken ?? string.Empty).Take(RefreshInterval).ToArray())}");
                        EventsLogger.Info("AuthClientWrapper", s.ToString());
                        _authClient.StopBackgroundWorker();
                        // The client's background worker is stopped first so only this loop
                        // renews; if it has not stopped within the timeout the pass is skipped and
                        // retried later.
                        if (!WaitHelper.Wait(() => !_authClient.IsRefreshActive, timeout: 1000))
                        {
                            continue;
                        }

                        // The token is captured so that a different token assigned through
                        // LongToken during the call is not wiped below.
                        var token = _authClient.LongToken;
                        var r = _authClient.UpdateShortByLong(null);

                        // A missing response or Unauthorized drops the long token, after which
                        // later passes idle until a new one is set.
                        if (r == null || r.Status == HttpStatusCode.Unauthorized)
                        {
                            if (_authClient.LongToken == token)
                            {
                                _authClient.LongToken = null; 
                            }
                            continue;
                        }

                        if (r.HasException)
                        {
                            EventsLogger.Error(this, new Exception(r.WebException.Message));
                            continue;
                        }

                        if (!Confirm(_authClient))
                        {
                            continue;
                        }

                        User = r.item;

                        // A lifetime that does not parse as a number becomes 0, which makes the
                        // next pass renew again.
                        _ttl = double.TryParse(_authClient.LongTokenTtl, out var ttl) ? ttl : 0;

                       
                        var sb = new StringBuilder()
                           .AppendLine()
                           .AppendLine("	Токены обновлены")
                           .AppendLine($"	Url:        {_authUrl}")
                           .AppendLine($"	UserId:     {User.userId}")
                           .AppendLine($"	UserRoleId: {User.roleId}")
                           .AppendLine($"	Ttl:        {_ttl}");
                        EventsLogger.Info(this, sb.ToString());
                        // Restarting here opens the new lifetime window that the due check above
                        // measures.
                        _stopWatch.Restart();
                        OnRefreshed?.Invoke(this);
                        // The background worker stopped above resumes only after a full success.
                        _authClient.StartBackgroundWorker();
                        StoreToken(_authUrl);
                    }
                    else if (_lastToken != _authClient.LongToken)
                    {
                        StoreToken(_authUrl);
                        _lastToken = _authClient.LongToken;
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{0a88ff53-0896-4fd9-936d-0df8d9f1f480}");
                }
                finally
                {
                    // Runs after every pass, including those ended by continue or an exception, so
                    // the loop runs at most once every 10 seconds and never exits.
                    Thread.Sleep((int) TimeSpan.FromSeconds(RefreshInterval).TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Confirms the client's long token with the server; false when there is no response or the
        /// response carries an exception, which is logged.
        /// </summary>
        private static bool Confirm(AuthClient authClient)
        {
            var r  = authClient.ConfirmLong(null);
            if (r == null)
            {
                return false;
            }

            if (r.HasException)
            {
                EventsLogger.Error("AuthClientWrapper", new Exception(r.WebException.Message));
                return false;
            }
            return true;
        }

        public string LongToken
        {
            get => _authClient.LongToken;
            set => _authClient.LongToken = value;
        }

        public string ShortToken => _authClient.ShortToken;

        public void FillHeaders(ReqArg reqArg)
        {
            _authClient.FillHeaders(reqArg);
            // Local UTC offset in minutes with its sign inverted: at UTC+3 the header value is
            // -180.
            reqArg.AddHeader("timezone", (-(int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes).ToString());
        }

        /// <summary>
        /// Static, so it holds the user from the latest successful renewal of any instance.
        /// </summary>
        public static A4User User { get; private set; }

        /// <summary>
        /// Empty array while no user has been set.
        /// </summary>
        public static string[] Permissions => User?.permissions ?? Array.Empty<string>();

        public static string EncryptToken(string token)
        {
            // Blocks on the asynchronous encryption; an empty token maps to null, and DecryptToken
            // below does the same.
            return string.IsNullOrEmpty(token) ? null : Encryptor.EncryptAsync(token, TokenEncryptKey).Result;
        }

        public static string DecryptToken(string token)
        {
            return string.IsNullOrEmpty(token) ? null : Encryptor.DecryptAsync(token, TokenEncryptKey).Result;
        }

        public void StoreToken(string authUrl)
        {
            if (UseStorage == false)
            {
                return;
            }

            // Stored under a key per auth URL, so several URLs keep separate tokens; a null long
            // token is stored as null.
            AggregatorProfileManager.Profiles.Storage["TokenStorage_" + authUrl] = EncryptToken(LongToken);
            AggregatorProfileManager.Profiles.SaveSettings();
        }

        private void RestoreToken(string authUrl)
        {
            if (UseStorage == false)
            {
                return;
            }

            var t = AggregatorProfileManager.Profiles.Storage["TokenStorage_" + authUrl];
            // An empty entry leaves the client's long token unchanged.
            if (string.IsNullOrEmpty(t))
            {
                return;
            }

            _authClient.LongToken = DecryptToken(t);

        }
    }
}
