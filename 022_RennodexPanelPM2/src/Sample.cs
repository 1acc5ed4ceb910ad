/*
 * Base class for four-byte samples. Serialize reads four bytes and passes them to the subclass's
 * DecodeSample, which fills Value and calls DecodeService to split the service byte into Rrrrr and
 * Ttt.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2.Helpers;

namespace Rennodex.Panel.PM2
{
    public abstract class Sample : NotifyPropertyChanged, IBinarySerializable
    {
        /// <summary>
        /// Значение
        /// </summary>
        public double Value { get => _value; set => SetProperty(ref _value, value); }
        /// <summary>
        /// Служебное значение
        /// </summary>
        public byte Rrrrr
        {
            get => _rrrrr; 
            set => SetProperty(ref _rrrrr, value);
        }
        
        /// <summary>
        /// Служебное значение
        /// </summary>
        public byte Ttt
        {
            get => _ttt;
            set => SetProperty(ref _ttt, value);
        }

        protected abstract void DecodeSample(byte[] value);

        public void Serialize(Wrapper wrapper)
        {
            // The write getter supplies null, so data reaches DecodeSample only on the read path.
            wrapper.AsBytes(4, () => null, DecodeSample);
        }

        protected void DecodeService(uint value)
        {
            // Rrrrr takes the bits above the low three and Ttt takes the low three. For example,
            // 0xAB (171) gives Rrrrr 21 and Ttt 3.
            Rrrrr = (byte)(value >> 3);
            Ttt = (byte)(value & 0x07);
        }

        private double _value;
        private byte _rrrrr, _ttt;
    }
}
