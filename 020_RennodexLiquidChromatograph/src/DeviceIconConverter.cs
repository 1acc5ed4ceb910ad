/*
 * Chooses one of eight brushes set from XAML for a device icon. In the multi-binding, the first
 * value is the power flag and the second is the device class.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.LiquidChromatograph
{
	/// <summary>
	/// Входной параметр value: 0 - выключен, 1 - включен
	/// </summary>
	internal class DeviceIconConverter : IMultiValueConverter
	{
		#region Property Brush
		public Brush DetectorOn { get; set; }
		public Brush DetectorOff { get; set; }
		public Brush ColumnOn { get; set; }
		public Brush ColumnOff { get; set; }
		public Brush PumpOn { get; set; }
		public Brush PumpOff { get; set; }
		public Brush AutosamplerOn { get; set; }
		public Brush AutosamplerOff { get; set; }
		#endregion


		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// The casts throw if fewer than two values arrive or they have other types, such
				// as unset values while bindings resolve. The catch then returns DoNothing, so the
				// target keeps its current brush.
				LcDeviceClass deviceClass = (LcDeviceClass)values[1];
				bool powerOn = (bool)values[0];

				switch (deviceClass)
				{
					case LcDeviceClass.Pump:
						return powerOn ? PumpOn : PumpOff;
					case LcDeviceClass.Autosampler:
						return powerOn ? AutosamplerOn : AutosamplerOff;
					case LcDeviceClass.Column:
						return powerOn ? ColumnOn : ColumnOff;
					case LcDeviceClass.Detector:
						return powerOn ? DetectorOn : DetectorOff;
				}
			}
			catch
			{
				return Binding.DoNothing;
			}
            // A device class without a case also leaves the target unchanged.
            return Binding.DoNothing;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
