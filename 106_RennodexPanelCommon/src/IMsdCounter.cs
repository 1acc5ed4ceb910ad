/*
 * Usage counter held as TimeSpan values, with a default maximum, name, action, unit and id. It can
 * be reset and raises change notification.
 */
using System;
using System.ComponentModel;

namespace Rennodex.Panel.Common
{
    public interface IMsdCounter : INotifyPropertyChanged
    {
        TimeSpan DefaultMax { get; }
        TimeSpan Value { get; }
        string Name { get; }
        string Action { get; }
        IMsdCounterUnit Unit { get; }
        string Id { get; }
        void Reset();
    }
}
