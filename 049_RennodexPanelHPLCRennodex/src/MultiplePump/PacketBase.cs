/*
 * Base for multi-pump wrappers: reads come from the first source, writes go to all sources, and
 * source events are raised again here.
 */
using Rennodex.Panel.Common.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    public class PacketBase<T> : NotifyPropertyChanged where T : NotifyPropertyChanged
    {
        public PacketBase(T[] source)
        {
            Source = source;
            foreach (var e in source)
                e.PropertyChanged += SourcePropertyChanged;
        }

        protected virtual void SourcePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Throws IndexOutOfRangeException when the array is empty; a null array already fails in
        /// the constructor's foreach.
        /// </summary>
        protected VT GetValue<VT>(Func<T, VT> getter) => getter(Source[0]);
        protected void SetValue<VT>(Action<T, VT> action, VT value) => Source.ProcessAll(s => action(s, value), null);

        protected T[] Source
        {
            get;
            set;
        }
    }
}
