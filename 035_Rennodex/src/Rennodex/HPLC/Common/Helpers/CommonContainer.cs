using System;
using System.ComponentModel;
using System.Linq;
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
        /// The name is built as the source prefix plus the property, for example "Pump_Flow", once
        /// for each field holding the sender; the prefix is read from the field name,
        /// "_source_" + prefix + "_" + type name.
        /// </summary>
        public void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var typeSuffix = "_" + sender.GetType().Name;
            foreach (var field in GetType().GetFields().Where(f => f.Name.StartsWith("_source_") && f.GetValue(this) == sender))
                RaisePropertyChanged($"{field.Name.Substring(8, field.Name.Length - 8 - typeSuffix.Length)}_{e.PropertyName}");
        }

        public void SourceExternalUpdated(IPacket<byte> packet)
        {
            OnSourceExternalUpdated?.Invoke(packet);
        }

        public event Action<IPacket<byte>> OnSourceExternalUpdated;
    }
}
