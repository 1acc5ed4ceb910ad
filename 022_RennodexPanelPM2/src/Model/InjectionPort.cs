/*
 * Presents an injection port as a named device whose parameters are views over two gas objects.
 * Program, FlowDivision and GasMode read and write the first gas, while PressureSplit,
 * SeptumPurge, TotalConsumption, IsoI and Flow read and write the second. The constructor
 * subscribes to change events from both gases, and GasPropertyChanged re-raises matching names on
 * the port so that bindings to the port follow either gas. Dispose removes those handlers. The
 * port owns no packets of its own.
 */
using System.ComponentModel;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;


namespace Rennodex.Panel.PM2.Model
{
	class InjectionPort : NotifyPropertyChanged, INamedDevice<byte>
	{
		private readonly FlatParams<byte> _flatParams;
		private const string Id = "P";
		private readonly InstrumentSettings _settings;
		private readonly int _number;
		private readonly Gas _gas1;
		private readonly SubGas _gas2;

		private const string ProgramProperty = nameof(Program);
		private const string FlowDivisionProperty = nameof(FlowDivision);
		private const string GasModeProperty = nameof(GasMode);
		private const string TotalConsumptionProperty = nameof(TotalConsumption);

		public InjectionPort(Instrument instrument, InstrumentSettings settings,
			int number, Gas gas1, SubGas gas2)
		{
			_settings = settings;
			_number = number;
			_gas1 = gas1;
			_gas2 = gas2;

			_gas1.PropertyChanged += GasPropertyChanged;
			_gas2.PropertyChanged += GasPropertyChanged;

			_flatParams = new(this, instrument);
		}

		/// <summary>
		/// Both gases feed this one switch, so a recognised name from either gas is re-raised on
		/// the port, and other names are ignored.
		/// </summary>
		private void GasPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case ProgramProperty:
					// A Program change from either gas raises all three names, because
					// TotalConsumption and IsoI also read the second gas's Program list.
					RaisePropertyChanged(ProgramProperty, TotalConsumptionProperty, "IsoI");
					break;
				case FlowDivisionProperty:
					RaisePropertyChanged(FlowDivisionProperty);
					break;
				case GasModeProperty:
					RaisePropertyChanged(GasModeProperty);
					break;
				case "CalculatedFlow":
					// The second gas reports this value as CalculatedFlow, and the port exposes it
					// as Flow.
					RaisePropertyChanged("Flow");
					break;
				case "PressureSplit":
					RaisePropertyChanged(nameof(PressureSplit));
					break;
				case "SeptumPurge":
					RaisePropertyChanged(nameof(SeptumPurge));
					break;
			}
		}

		public void Dispose()
		{
			_gas1.PropertyChanged -= GasPropertyChanged;
			_gas2.PropertyChanged -= GasPropertyChanged;
		}

		public IEnumerable<IPacket<byte>> Packets => _packets;
		public FlatParams<byte> FlatParams => _flatParams;

		public void TransferConfig()
		{
		}

		string INamedDevice<byte>.Id => Id;

		public int Number => _number;

		#region Атрибуты

		[AssignedParameter]
		public bool PressureSplit
		{
			get => _gas2.PressureSplit;
			set => _gas2.PressureSplit = value;
		}

		[AssignedParameter]
		public double SeptumPurge
		{
			get => _gas2.SeptumPurge;
			set => _gas2.SeptumPurge = value;
		}

		[AssignedParameter(Alias = "Iso")]
		public virtual List<double> Program
		{
			get => _gas1.Program;
			set => _gas1.Program = value;
		}

		[AssignedParameter]
		public double FlowDivision
		{
			get => _gas1.FlowDivision;
			set => _gas1.FlowDivision = value;
		}

		[AssignedParameter]
		public double TotalConsumption
		{
			// Reads element 0 of the second gas's program, so an empty program list makes the
			// getter throw.
			get => _gas2.Program[0];
			set
			{
				// The setter copies the list, edits the copy and assigns it back, so that the
				// gas's Program setter runs. For example, setting 7 on [5, 1, 2] assigns a new
				// list [7, 1, 2].
				var list = _gas2.Program.ToList();
				list[0] = value;
				_gas2.Program = list;
			}
		}

		[AssignedParameter]
		public List<double> IsoI
		{
			get => _gas2.Program;
			set => _gas2.Program = value;
		}


		[AssignedParameter]
		public int GasMode
		{
			get => _gas1.GasMode;
			set => _gas1.GasMode = value;
		}

		[AssignedParameter]
		public double Flow
		{
			get => _gas2.CalculatedFlow;
			set => _gas2.CalculatedFlow = value;
		}


		#endregion
		/// <summary>
		/// An empty sequence, so Packets yields nothing for this device.
		/// </summary>
		private readonly IEnumerable<IPacket<byte>> _packets = new IPacket<byte>[] { };



	}
}
