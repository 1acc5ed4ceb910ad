/*
 * Resamples a stream of readings from the device rate to a target rate. When the device rate is at
 * least the target, it averages blocks of input. Otherwise it interpolates linearly between
 * consecutive inputs. Each output batch goes to the SamplesReaded callback, and Count tallies the
 * samples emitted. _position and _lastSample carry over between WriteSamples calls.
 */
using System;
using System.Linq;

namespace Rennodex.VirtualChromatograph.EasySep.Helpers {
    public class SamplesProcessor {
        private readonly int _count;
        private readonly int _deviceFrequency;
        private int _frequency;
        private readonly float[] _buffer;
        private int _position;
        private float _lastSample = float.NaN;

        public SamplesProcessor(int count, int deviceFrequency, int frequency) {
            _count = count;
            _deviceFrequency = deviceFrequency;
            _frequency = frequency;
            _buffer = new float[50];
        }

        public int Count { get; private set; }

        public Action<float[]> SamplesReaded { get; set; }

        public void WriteSamples(float[] samples) {
            // Integer division picks the mode: device 100 and target 10 give 10 inputs per
            // averaged output, while device 10 and target 100 give 0, which selects interpolation.
            int countReaded = _deviceFrequency / _frequency;
            if (countReaded > 0) {
                foreach (float sample in samples) {
                    _buffer[_position++] = sample;
                    if (_position >= countReaded) {
                        InternalSamplesReaded(new[] { _buffer.Take(countReaded).Average() });
                        _position = 0;
                    }
                }
            } else {
                countReaded = _frequency / _deviceFrequency;
                foreach (float sample in samples) {
                    // The very first sample has no predecessor, so it is passed through alone.
                    if (float.IsNaN(_lastSample)) {
                        _lastSample = sample;
                        InternalSamplesReaded(new[] { sample });
                    }
                    else {
                        // With last 0, new 10 and countReaded 4, step is -2.5 and the outputs are
                        // 2.5, 5, 7.5, 10.
                        float step = (_lastSample - sample) / countReaded;
                        float[] outSamples = new float[countReaded];
                        for (int j = 0; j < countReaded; j++)
                            outSamples[j] = _lastSample - step * (j + 1);
                        // Forces the final output to equal the exact input sample.
                        outSamples[countReaded - 1] = sample;
                        InternalSamplesReaded(outSamples);
                        _lastSample = sample;
                    }
                }
            }
        }

        /// <summary>
        /// _lastSample is kept, so interpolation continues from the previous sample.
        /// </summary>
        public void Reset() {
            _position = 0;
            Count = 0;
        }

        public void SetFrequency(int frequency) {
            _frequency = frequency;
        }

        private void InternalSamplesReaded(float[] samples) {
            Count = (Count + samples.Length) % int.MaxValue;
            SamplesReaded?.Invoke(samples);
        }
    }
}
