/*
 * Stores a string, returns it, and signals when it changes.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IStorageSupport
    {
        void SetData(string data);
        string GetData();
        event Action<IStorageSupport, string> DataChanged;
    }
}
