using System.ComponentModel;

namespace Rennodex.Chromatogram.Model.Helpers
{
    public static class PropertyChangedExtension
    {
        /// <summary>Raises the event for each of the properties when anyone listens.</summary>
        public static void Raise(this PropertyChangedEventHandler handler, object sender, params string[] propertyNames)
        {
            if (handler == null) return;
            foreach (var name in propertyNames) handler(sender, new PropertyChangedEventArgs(name));
        }
    }
}
