// Stand-in for the data system's secure user: the service account under which the programs write to the shared
// data folders. No such account exists here, so the work runs under the current user.
using System;

namespace Rennodex.Chromatogram.Manager
{
    public static class SecureUser
    {
        /// <summary>Acts as the secure user until disposed where that user can be had; otherwise as the current user.</summary>
        public static IDisposable TryImpersonate()
        {
            return new CurrentUser();
        }

        private class CurrentUser : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
