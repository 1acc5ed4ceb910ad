/*
 * Shows the properties of several change-notifying sources as prefixed properties of this one
 * object and relays their change events under the same prefixed names.
 */
using System.Linq;
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    public class PropertyHost : NotifyPropertyChanged
    {
        public PropertyHost(INotifyPropertyChanged[] sources)
        {
            foreach (var source in sources)
            {
                // Runs once per source, each time registering a provider for this instance that
                // covers all the sources.
                TypeDescriptor.AddProvider(new ParamDescriptionProvider(sources.OfType<object>().ToArray()), this);

                source.PropertyChanged += SourcePropertyChanged;
            }
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Builds the name the same way as ParamDescriptionProvider, so bindings to the merged
            // names refresh.
            RaisePropertyChanged(new[] { sender.GetType().Name + "_" + e.PropertyName });
        }

        public void ReRaisePropertyChanged(string[] properties)
        {
            // Raises the given names unchanged, so callers must pass merged names themselves.
            RaisePropertyChanged(properties);
        }
    }
}
