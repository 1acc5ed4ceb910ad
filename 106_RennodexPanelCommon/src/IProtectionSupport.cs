/*
 * Sets protection until a date, removes it with a byte code, and reports whether it is active.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IProtectionSupport
    {
        void SetProtection(DateTime endDate);
        void RemoveProtection(byte[] code);
        bool IsProtectionActive { get; }
    }
}
