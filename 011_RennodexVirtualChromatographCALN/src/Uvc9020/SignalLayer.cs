/*
 * Defines two serializable state blocks. Each exposes its values as change-notifying properties
 * and hands them to a Wrapper in a fixed order through an explicit IBinarySerializable.Serialize.
 * Each also holds an identifier fixed at construction and reachable only through IComposite.Id.
 * Signal carries three float readings, and SigOut carries a source, a signal type and two float
 * factors, all marked ModeParameter.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal class Signal : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        private readonly string _id;
        private float _absorbance;
        private float _referenceE;
        private float _sampleE;

        string IComposite.Id => _id;

        /// <summary>
        /// Three Single values go in this order; rearranging the calls changes where each reading
        /// lands in the sequence.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => Absorbance, v => Absorbance = v);
            wrapper.AsSingle(() => ReferenceE, v => ReferenceE = v);
            wrapper.AsSingle(() => SampleE, v => SampleE = v);
        }

        /// <summary>
        /// These setters assign and raise the notification directly instead of going through
        /// SetProperty, so every assignment notifies listeners, even when the new value equals the
        /// old one. Signal's properties carry no parameter attribute.
        /// </summary>
        public float Absorbance
        {
            get { return _absorbance; }
            set
            {
                _absorbance = value;
                RaisePropertyChanged(nameof(Absorbance));
            }
        }

        public float ReferenceE
        {
            get { return _referenceE; }
            set
            {
                _referenceE = value; 
                RaisePropertyChanged(nameof(ReferenceE));
            }
        }

        public float SampleE
        {
            get { return _sampleE; }
            set
            {
                _sampleE = value; 
                RaisePropertyChanged(nameof(SampleE));
            }
        }

        public Signal(string id = "Signal")
        {
            _id = id;
        }
    }

    internal class SigOut : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        private readonly string _id;
        private SigOutChannel _source;
        private SignalType _type;
        private float _conversion;
        private float _offset;

        string IComposite.Id => _id;

        /// <summary>
        /// Source and Type are enum-typed but pass through AsByte like plain bytes, and they come
        /// ahead of the two Single values.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Source, v => Source = v);
            wrapper.AsByte(() => Type, v => Type = v);
            wrapper.AsSingle(() => Conversion, v => Conversion = v);
            wrapper.AsSingle(() => Offset, v => Offset = v);
        }

        [ModeParameter]
        public SigOutChannel Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value, nameof(Source)); }
        }

        [ModeParameter]
        public SignalType Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value, nameof(Type)); }
        }

        [ModeParameter]
        public float Conversion
        {
            get { return _conversion; }
            set { SetProperty(ref _conversion, value, nameof(Conversion)); }
        }

        [ModeParameter]
        public float Offset
        {
            get { return _offset; }
            set { SetProperty(ref _offset, value, nameof(Offset)); }
        }

        /// <summary>
        /// The default identifier is "SigOut"; pass another string to tell several instances apart
        /// through IComposite.Id.
        /// </summary>
        public SigOut(string id = "SigOut")
        {
            _id = id;
        }
    }
}
