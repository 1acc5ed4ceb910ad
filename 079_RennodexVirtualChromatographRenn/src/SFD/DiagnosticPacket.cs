/*
 * Holds five single-byte values, Plus_V_V, Plus_XII_V, Minus_XII_V, Plus_XXIV_V and Common, as
 * observable properties and hands them to a Wrapper through Serialize. Each wrapper call takes a
 * getter and a setter, so the call order in Serialize is the single layout used whichever way the
 * wrapper moves data. Setters go through SetProperty with the matching name constant, and Id is
 * fixed at 0x0C.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class DiagnosticPacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            // Five AsByte calls in a row; inserting or reordering one shifts every following field
            // in the wrapper's sequence.
            wrapper.AsByte(() => Plus_V_V, b => Plus_V_V = b);
            wrapper.AsByte(() => Plus_XII_V, b => Plus_XII_V = b);
            wrapper.AsByte(() => Minus_XII_V, b => Minus_XII_V = b);
            wrapper.AsByte(() => Plus_XXIV_V, b => Plus_XXIV_V = b);
            wrapper.AsByte(() => Common, b => Common = b);
        }

        /// <summary>
        /// None of the five properties carries MeasuredParameter, unlike the calibration packet.
        /// </summary>
        [IgnoreParameter]
        public byte Id { get { return 0x0C; } }

        /// <summary>
        /// Название свойства <see cref="Plus_V_V"/>
        /// </summary>
        public const string Plus_V_VPropertyName = "Plus_V_V";
        /// <summary>
        /// Backing field names are spelled differently from the property names, but only the string
        /// constants reach SetProperty, so those constants must match the property names exactly.
        /// </summary>
        private byte _plusVV = default(byte);
        public byte Plus_V_V
        {
            get { return _plusVV; }

            set { SetProperty(ref _plusVV, value, Plus_V_VPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="Plus_XII_V"/>
        /// </summary>
        public const string Plus_XII_VPropertyName = "Plus_XII_V";
        private byte _plusXiiV = default(byte);
        public byte Plus_XII_V
        {
            get { return _plusXiiV; }

            set { SetProperty(ref _plusXiiV, value, Plus_XII_VPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="Minus_XII_V"/>
        /// </summary>
        public const string Minus_XII_VPropertyName = "Minus_XII_V";
        private byte _minusXiiV = default(byte);
        public byte Minus_XII_V
        {
            get { return _minusXiiV; }

            set { SetProperty(ref _minusXiiV, value, Minus_XII_VPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="Plus_XXIV_V"/>
        /// </summary>
        public const string Plus_XXIV_VPropertyName = "Plus_XXIV_V";
        private byte _plusXxivV = default(byte);
        public byte Plus_XXIV_V
        {
            get { return _plusXxivV; }

            set { SetProperty(ref _plusXxivV, value, Plus_XXIV_VPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="Common"/>
        /// </summary>
        public const string CommonPropertyName = "Common";
        private byte _common = default(byte);
        public byte Common
        {
            get { return _common; }

            set { SetProperty(ref _common, value, CommonPropertyName); }
        }
    }
}
