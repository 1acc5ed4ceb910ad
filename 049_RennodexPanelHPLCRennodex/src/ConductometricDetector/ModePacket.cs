/*
 * Holds the measurement mode sent under packet id 3, right after the config packet in RunMethod:
 * range, temperature, autozero and autozero-at-start, one byte each. It is also registered for
 * receipt, so an incoming id 3 frame refills the same properties through the identical Serialize
 * order.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class ModePacket : NotifyPropertyChanged, IPacket
    {
        private byte _id = 3;
        private byte _range;
        private byte _thermostat;
        private byte _temperature;
        private byte _autoZero;
        private byte _autozeroAtStart;

        /// <summary>
        /// Four bytes in this order; when the device overwrites them, the setters notify through
        /// SetProperty.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Range, val => Range = val);
            wrapper.AsByte(() => Temperature, val => Temperature = val);
            wrapper.AsByte(() => AutoZero, val => AutoZero = val);
            wrapper.AsByte(() => AutozeroAtStart, val => AutozeroAtStart = val);
        }

        [IgnoreParameter]
        public byte Id
        {
            get => _id;
            set => _id = value;
        }

        [AssignedParameter]
        public byte Range
        {
            get => _range;
            set => SetProperty(ref _range, value);
        }

        [AssignedParameter]
        public byte Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }

        [AssignedParameter]
        public byte AutoZero
        {
            get => _autoZero;
            set => SetProperty(ref _autoZero, value);
        }

        [AssignedParameter]
        public byte AutozeroAtStart
        {
            get => _autozeroAtStart;
            set => SetProperty(ref _autozeroAtStart, value);
        }
    }
}
