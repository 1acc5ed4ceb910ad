using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Profile manager of a main server (/profileManager): connects a client to a profile by
    /// running the profile in its own process and handing back that process's address.
    /// </summary>
    public class ProfileManagerChannel : Hub
    {
        /// <summary>
        /// A token, when given, must be one the auth server accepts; its user becomes the user of
        /// the profile process. The address is the one the client reached this server at, with the
        /// port of the profile process. The process gets the token encrypted, as profiles store it.
        /// </summary>
        public static ConnectionResult Connect(string profileId, string token, HttpContext context)
        {
            var profile = string.IsNullOrEmpty(profileId) ? null : AggregatorProfileManager.Profiles[profileId];
            if (profile == null)
                return new ConnectionResult { Error = ConnectionError.ProfileNotFound };

            string userId = null;
            if (!string.IsNullOrEmpty(token))
            {
                var user = AuthClientWrapper.Parse(ChromatogramUploader.AuthUrl, token);
                if (user == null)
                    return new ConnectionResult { Error = ConnectionError.InvalidToken };
                userId = user.userId;
            }

            try
            {
                var port = ProfileLauncher.Connect(profile, userId, null, false, AuthClientWrapper.EncryptToken(token));
                if (port < 0)
                    return new ConnectionResult { Error = ConnectionError.AlreadyInUse };

                var request = context.Request;
                return new ConnectionResult { Url = $"{request.Scheme}://{request.Host.Host}:{port}" };
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ProfileManagerChannel), ex, "{5B0E2C61-7A3F-4D89-9C14-2E6B8F0A3D57}");
                return new ConnectionResult { Error = ConnectionError.LocalServerNotDetected };
            }
        }
    }
}
