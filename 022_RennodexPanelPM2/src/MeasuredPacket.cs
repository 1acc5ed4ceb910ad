/*
 * Holds a counter and a variable-length list of samples of type T, with a packet id the caller
 * sets. A read clears the list and decodes samples until fewer than four bytes remain; a write
 * emits the counter and the current samples. The list is locked during serialization and while
 * Samples copies it, so readers never see a half-filled list.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class MeasuredPacket<T> : NotifyPropertyChanged, IPacket<byte>
        where T : Sample
    {
        private byte _id;
        private byte _counter;
        private readonly List<T> _samples = new List<T>();

        public event EventHandler? Updated;

        /// <summary>
        /// Measured on a new instance, whose sample list is empty.
        /// </summary>
        private static readonly byte MaxLength = new Lazy<byte>(() => new MeasuredPacket<T>(4).Length()).Value;

        public MeasuredPacket(int samplesCount = 4)
        {
        }

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Counter, b => Counter = b);

            lock (_samples)
            {
                // Each read rebuilds the list from the wrapper, so samples never carry over from
                // an earlier packet.
                if (wrapper is ReaderWrapper)
                    _samples.Clear();
                else
                    foreach (var written in _samples)
                        wrapper.AsComposite(written);
                // Continues while more than three bytes are left: with Size 20, a sample starting
                // at 16 is read, but at 17 the loop stops.
                while (wrapper is ReaderWrapper && wrapper.Position + 3 < wrapper.Size)
                {
                    var sample = Activator.CreateInstance<T>();
                    wrapper.AsComposite(sample);
                    _samples.Add(sample);
                }

                if (wrapper is ReaderWrapper)
                    PacketHelper.RaiseUpdated(Updated, this);
            }
        }
        
        public byte Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public byte Counter
        {
            get => _counter;
            set => SetProperty(ref _counter, value);
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while a new packet is being read.
        /// </summary>
        public IEnumerable<T> Samples
        {
            get
            {
                lock (_samples)
                    return _samples.ToArray();
            }
        }
        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
