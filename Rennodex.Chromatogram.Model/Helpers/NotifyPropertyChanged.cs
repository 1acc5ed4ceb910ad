using System;
using System.ComponentModel;

namespace Rennodex.Chromatogram.Model.Helpers
{
    /// <summary>Base of the model objects that report changes of their properties.</summary>
    [Serializable]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        // Not serialized: packages are copied with BinaryFormatter (Serializer.DeepClone), and the listeners are UI objects.
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, propertyName);
        }
    }

    /// <summary>An object held by another (an extra by its Extras, Extras by its process).</summary>
    public interface IOwnedItem
    {
        object Owner { get; }
    }

    public static class OwnerExtension
    {
        /// <summary>The nearest owner of type T up the chain of owners; null when there is none.</summary>
        public static T FindOwner<T>(this IOwnedItem item) where T : class
        {
            var owner = item.Owner;
            while (owner != null)
            {
                var found = owner as T;
                if (found != null) return found;
                var owned = owner as IOwnedItem;
                owner = owned == null ? null : owned.Owner;
            }
            return null;
        }
    }
}
