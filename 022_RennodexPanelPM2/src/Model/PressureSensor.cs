/*
 * Exposes the temperature module's corrected environment pressure as the only measured parameter
 * of a single named device. Any change event from the module, whatever its property name, raises
 * Pressure so that listeners re-read it. Dispose unsubscribes from the module.
 */
using System.ComponentModel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
	class PressureSensor : NotifyPropertyChanged, INamedDevice<byte>
	{
		private readonly TemperatureModule _tempModule;
		private readonly FlatParams<byte> _flatParams;

		public PressureSensor(Instrument instrument, TemperatureModule tempModule)
		{
			_flatParams = new(this, instrument);
			_tempModule = tempModule;
			_tempModule.PropertyChanged += TempModulePropertyChanged;
		}

		/// <summary>
		/// The property name is not checked, so every module change raises Pressure, even when it
		/// leaves the corrected pressure unchanged.
		/// </summary>
		private void TempModulePropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(Pressure));
		}

		public void Dispose()
		{
			_tempModule.PropertyChanged -= TempModulePropertyChanged;
		}

		public IEnumerable<IPacket<byte>> Packets { get; private set; }

		public FlatParams<byte> FlatParams => _flatParams;

		public string Id => "PressureSensor";

		public int Number => 1;

		/// <summary>
		/// Returns -1 when the module field is null, and otherwise the module's corrected value.
		/// </summary>
		[MeasuredParameter(Alias = nameof(Pressure))]
		public double Pressure => _tempModule?.EnvironmentPressureCorrected ?? -1;
	}
}
