/*
 * Extension that builds a display name from a user's JSON profile as surname, a space, then first
 * name, and returns null when the user or profile is missing or the profile cannot be read.
 */
using Analytic4.Client.Auth;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public static class A4UserHelper
    {
        public static string GetUserName(this A4User user)
        {
            if (string.IsNullOrEmpty(user?.profile))
            {
                return null;
            }
            try
            {
                var profile = Serializer.JsonDeserializeFromString<A4Profile>(user.profile);
                return profile.surName + " " + profile.firstName;
            }
            catch
            {
                return null;
            }
        }

    }
}
