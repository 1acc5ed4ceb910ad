/*
 * Holds a single byte Status, marked MeasuredParameter, which Serialize passes to the wrapper as a
 * getter and setter pair; Id is fixed at 0x60.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class StatusSvetofiltrPacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Status, b => Status = b);

        }

        [IgnoreParameter]
        public byte Id { get { return 0x60; } }

        /// <summary>
        /// Название свойства <see cref="Status"/>
        /// </summary>
        public const string StatusPropertyName = "Status";
        /// <summary>
        /// Status starts at zero, and every change goes through SetProperty with
        /// StatusPropertyName.
        /// </summary>
        private byte _status = default(byte);
        [MeasuredParameter]
        public byte Status
        {
            get { return _status; }

            set { SetProperty(ref _status, value, StatusPropertyName); }
        }
    }
}
