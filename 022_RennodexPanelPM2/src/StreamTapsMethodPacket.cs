/*
 * Describes a stream-taps method for one channel in two wire layouts that share one set of
 * properties. The base class writes three global times, the injection count, three taps of four
 * switching times each and a valve number. The internal Ex subclass has its own id. It skips the
 * global times and the valve number and instead sends four taps, each with finer switching times,
 * a waiting time and two bit-packed bytes. Both layouts raise Updated only after a read.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PM2
{
    public class StreamTapsMethodPacket : NotifyPropertyChanged, IPacket<byte>
    {
        private double _delayTime;
        private double _analysisTime;
        private double _valveTime;
        private readonly Tap[] _taps = new Tap[] { new Tap(), new Tap(), new Tap() };
        private int _injectionsCount;
        private int _valveNumber;

        /// <summary>
        /// Virtual so the Ex layout can expose its four-tap array; the base Serialize walks its own
        /// three-tap field directly.
        /// </summary>
        public virtual Tap[] Taps => _taps;

        public virtual void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);

            // Times go on the wire multiplied by 60, so 1.5 is sent as 90.
            wrapper.AsUInt16(() => DelayTime * 60, i => DelayTime = i / 60);
            wrapper.AsUInt16(() => AnalysisTime * 60, i => AnalysisTime = i / 60);
            wrapper.AsUInt16(() => ValveTime * 60, i => ValveTime = i / 60);
            wrapper.AsUInt16(() => InjectionsCount, i => InjectionsCount = i);

            for (var i = 0; i < _taps.Length; i++)
            {
                var tap = _taps[i];

                for (var j = 0; j < tap.SwitchingTime.Length; j++)
                {
                    // Copied because a for loop variable is one variable shared by all iterations;
                    // the lambdas capture this per-iteration copy.
                    var fj = j;
                    wrapper.AsUInt16(() => tap.SwitchingTime[fj] * 60, d => tap.SwitchingTime[fj] = d / 60);
                }
            }

            // ValveNumber sits in the high byte: 3 is sent as 0x0300 (768), and shifting right by
            // 8 on read drops the low byte.
            wrapper.AsUInt16(() => ValveNumber << 8, i => ValveNumber = i >> 8);

            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public double DelayTime
        {
            get => _delayTime;
            set => SetProperty(ref _delayTime, value);
        }

        public double AnalysisTime
        {
            get => _analysisTime;
            set => SetProperty(ref _analysisTime, value);
        }

        public double ValveTime
        {
            get => _valveTime;
            set => SetProperty(ref _valveTime, value);
        }

        public int InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        public int ValveNumber
        {
            get => _valveNumber;
            set => SetProperty(ref _valveNumber, value);
        }

        public virtual byte Id => ID;

        public virtual byte MaxLength => MaxLengthC;

        public event EventHandler Updated;

        protected void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }

        public class Tap
        {
            public double WaitingTime 
            { 
                get; 
                set; 
            }
            public bool Prelaunch 
            { 
                get; 
                set; 
            }
            public TapType TapType 
            { 
                get; 
                set; 
            }
            public TapPosition TapPosition 
            { 
                get; 
                set; 
            }
            public byte Valve1Number 
            { 
                get; 
                set; 
            }
            public byte Valve2Number 
            { 
                get; 
                set; 
            }
            /// <summary>
            /// Both layouts serialize every entry, so this length sets how many switching values
            /// each tap contributes.
            /// </summary>
            public double[] SwitchingTime = new double[4];
        }

        public enum TapType
        {
            Electro,
            Pneumo1,
            Pneumo2,
            PneumoTap
        }
        public enum TapPosition
        {
            NotActive,
            PosA,
            PosB
        }
        private const byte ID = 0x92;

        private static readonly byte MaxLengthC = new Lazy<byte>(() => new StreamTapsMethodPacket().Length()).Value;
        private byte _channel;
    }

    internal class StreamTapsMethodPacketEx : StreamTapsMethodPacket
    {
        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Channel, b => Channel = b);

            // Unlike the base layout, no delay, analysis or valve time follows the channel.
            wrapper.AsUInt16(() => InjectionsCount, i => InjectionsCount = i);

            foreach (var tap in Taps)
            {
                for (var j = 0; j < tap.SwitchingTime.Length; j++)
                {
                    var fj = j;
                    // Switching times here are 32-bit values times 600, ten times finer than the
                    // base layout: 1.5 becomes 900.
                    wrapper.AsUInt32(() => tap.SwitchingTime[fj] * 600, d => tap.SwitchingTime[fj] = d / 600);
                }

                wrapper.AsUInt16(() => tap.WaitingTime * 60, d => tap.WaitingTime = d / 60);

                // Flags byte: bit 0 is Prelaunch, bits 1 to 3 are TapType and bits 4 to 7 are
                // TapPosition. Prelaunch true, Pneumo2 and PosB pack to 1 | 4 | 32 = 37, and
                // reading 37 gives back 1, 2 and 2.
                wrapper.AsByte(() => (byte)((tap.Prelaunch ? 1 : 0) | ((byte)tap.TapType << 1) | ((byte)tap.TapPosition << 4)),
                    b =>
                    {
                        tap.Prelaunch = (b & 1) == 1;
                        tap.TapType = (TapType)((b >> 1) & 7);
                        tap.TapPosition = (TapPosition)((b >> 4) & 15);
                    });

                // Valve1Number takes the low nibble and Valve2Number the high one, so each must be
                // 0 to 15: 5 and 3 pack to 53, which unpacks to 5 and 3.
                wrapper.AsByte(() => tap.Valve1Number | (tap.Valve2Number << 4),
                    i =>
                    {
                        tap.Valve1Number = (byte)(i & 15);
                        tap.Valve2Number = (byte)((i >> 4) & 15);
                    });
            }

            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }

        }

        public override Tap[] Taps => _taps;

        public override byte Id => ID;

        public override byte MaxLength => MaxLengthC;

        /// <summary>
        /// Four taps instead of the base three; the Taps override returns this array.
        /// </summary>
        private readonly Tap[] _taps = new Tap[] { new Tap(), new Tap(), new Tap(), new Tap() };

        private const byte ID = 0xF1;
        private static readonly byte MaxLengthC = new Lazy<byte>(() => new StreamTapsMethodPacketEx().Length()).Value;
    }
}
