using System;
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.HPLC.Common.Helpers
{
    /// <summary>
    /// Base class of the generated settings type; it forwards source changes under the generated
    /// property names.
    /// </summary>
    public class CommonContainer : NotifyPropertyChanged
    {
        /// <summary>
        /// The name is built as the source type name plus the property, for example "Pump_Flow",
        /// which equals the generated name only when the source prefix is its bare type name, as
        /// for top-level sources.
        /// </summary>
        public void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged($"{sender.GetType().Name}_{e.PropertyName}");
        }

        public void SourceExternalUpdated(IPacket<byte> packet)
        {
            OnSourceExternalUpdated?.Invoke(packet);
        }

        public event Action<IPacket<byte>> OnSourceExternalUpdated;
    }
}
