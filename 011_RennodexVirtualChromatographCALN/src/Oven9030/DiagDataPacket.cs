/*
 * Models the diagnostic-result packet with code 0x906406: a diagnosis number, a measured value and
 * a pass flag. The fields are written one after another in Serialize order, without offsets. Like
 * the other packets, it works out MaxLength lazily from a default instance and raises change
 * notifications for each property.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal class DiagDataPacket : NotifyPropertyChanged, IPacket,IComposite
    {
        #region MaxLength
        /// <summary>
        /// Computed once, on first use, by serializing a new default instance.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new DiagDataPacket().Length());
        #endregion

        #region Code

        uint IPacket.Code => 0x906406;

        long IPacket.MaxLength => MaxLength.Value;
        #endregion

        #region Id

        private readonly string _id;

        string IComposite.Id => _id;
        #endregion

        #region IComposite Members
        /// <summary>
        /// There are no Seek calls, so each field starts where the previous one ended and field
        /// order defines the layout.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt32(() => Diagnosis, v => Diagnosis = v);
            wrapper.AsSingle(() => Value, v => Value = v);
            // The bool is carried as a single byte.
            wrapper.AsByte(() => Pass, v => Pass = v);
        }
        #endregion

        #region Diagnosis property

        private uint _diagnosis;

        public uint Diagnosis
        {
            get { return _diagnosis; }
            set { SetProperty(ref _diagnosis, value); }
        }
        #endregion

        #region Value property

        private float _value;

        public float Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
        #endregion

        #region Pass property

        private bool _pass;

        public bool Pass
        {
            get { return _pass; }
            set { SetProperty(ref _pass, value); }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Only the id is set; all field values start at their defaults until a wrapper's setter
        /// fills them.
        /// </summary>
        public DiagDataPacket(string id = "DiagDataPacket")
        {
            _id = id;
        }
        #endregion
    }
}
