/*
 * Holds a single byte SetFilter and passes it to the wrapper as a getter and setter pair; Id is
 * fixed at 0x06.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class SvetofiltrPacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => SetFilter, b => SetFilter = b);
        }

        [IgnoreParameter]
        public byte Id { get { return 0x06; } }


        /// <summary>
        /// Название свойства <see cref="SetFilter"/>
        /// </summary>
        public const string SetFilterPropertyName = "SetFilter";
        /// <summary>
        /// Starts at zero until a setter or the wrapper assigns it.
        /// </summary>
        private byte _setFilter = default(byte);
        /// <summary>
        /// SetFilter is the only property in these packets marked ConfigParameter rather than
        /// MeasuredParameter.
        /// </summary>
        [ConfigParameter]
        public byte SetFilter
        {
            get { return _setFilter; }

            set { SetProperty(ref _setFilter, value, SetFilterPropertyName); }
        }
    }
}
