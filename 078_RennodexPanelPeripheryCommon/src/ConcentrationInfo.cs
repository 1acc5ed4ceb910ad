/*
 * Holds a concentration as a value and a delta. Both are doubles that start at zero, and each set
 * raises change notification.
 */
using System;
using Rennodex.Panel.Periphery.Common.Helpers;

namespace Rennodex.Panel.Periphery.Common
{
    [Serializable]
    public class ConcentrationInfo : NotifyPropertyChanged
    {
        public ConcentrationInfo()
        {
        }

        /// Значение
        private double _value;
        /// НДС
        private double _delta;

        /// Значение
        public double Value { get => _value; set => SetProperty(ref _value, value); }
        /// НДС
        public double Delta { get =>_delta; set => SetProperty(ref _delta, value); }
    }
}
