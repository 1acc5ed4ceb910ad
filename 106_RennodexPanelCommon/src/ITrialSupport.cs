/*
 * Trial period handling: asks for a password, reports expiry with a TimeSpan, and accepts
 * passwords.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface ITrialSupport
    {
        event Action<ITrialSupport> PasswordRequired;
        event Action<ITrialSupport, TimeSpan> TrialPeriodExpired;
        void SendPassword(string password);
        void TrialProvokation();
    }
}
