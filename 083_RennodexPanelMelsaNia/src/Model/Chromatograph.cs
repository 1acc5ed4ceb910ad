/*
 * Keeps the instrument-wide chromatograph settings in step with two packets through one
 * PropertyMapper. The system packet carries the assigned pressure unit and pre-run flag both ways.
 * Its Updated event copies values into the properties, and TransferConfig or TransferMode copy the
 * properties back before handing the packet out. The instrument-information packet is supplied by
 * the caller, and this class acts only on its Updated event, refreshing the measured detector,
 * column, valve, EPC and autosampler properties. Dispose has to run so the handlers on both
 * packets are detached.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Model
{
    internal class Chromatograph : NotifyPropertyChanged, INamedDevice, IConfigDevice, IModeDevice, IInstrumentUnits
    {
        /// <summary>
        /// Created by the caller rather than here, which is why Dispose detaches from it separately
        /// instead of through Packets.
        /// </summary>
        private readonly InstrumentInformationPacket _instrumentInformation;
        private readonly SystemPacket _systemPacket;

        public const string PressureUnitPropertyName = "PressureUnit";
        private PressureUnits _pressureUnit;
        public const string PreRunPropertyName = "PreRun";
        private bool _preRun;
        public const string FrontDetectorPropertyName = "FrontDetector";
        private DetectorType _frontDetector;
        public const string BackDetectorPropertyName = "BackDetector";
        private DetectorType _backDetector;
        public const string AuxDetectorPropertyName = "AuxDetector";
        private DetectorType _auxDetector;
        public const string Inlet1ColumnPropertyName = "Inlet1Column";
        private ColumnType _inlet1Column;
        public const string Inlet2ColumnPropertyName = "Inlet2Column";
        private ColumnType _inlet2Column;
        public const string ValveQuantityPropertyName = "ValveQuantity";
        private int _valveQuantity;
        public const string AuxEpcQuantityPropertyName = "AuxEpcQuantity";
        private int _auxEpcQuantity;
        public const string Autosampler1PropertyName = "Autosampler1";
        private AutosamplerType _autosampler1;
        public const string Autosampler2PropertyName = "Autosampler2";
        private AutosamplerType _autosampler2;
        public const string Inlet3ColumnPropertyName = "Inlet3Column";
        private ColumnType _inlet3Column;

        /// <summary>
        /// Indexed by packet, it holds that packet's maps, each made of a property getter and
        /// setter followed by a packet-field getter and setter.
        /// </summary>
        private readonly PropertyMapper _mapper = new PropertyMapper();

        public Chromatograph(Instrument instrument, InstrumentInformationPacket instrumentInformation)
        {
            _instrumentInformation = instrumentInformation;

            _systemPacket = new SystemPacket();
            _systemPacket.Updated += PacketUpdated;
            // The enum goes through int and is stored as a byte, so a unit value above 255 keeps
            // only its low 8 bits in an unchecked context.
            _mapper[_systemPacket].AddMap(() => (int)PressureUnit,
                i => PressureUnit = (PressureUnits)i,
                () => _systemPacket.PressureUnit,
                i => _systemPacket.PressureUnit = (byte)i);
            // Written as 1 or 0. On reading, any positive byte counts as true, so a packet value
            // of 2 becomes true and is written back as 1.
            _mapper[_systemPacket].AddMap(() => PreRun ? 1 : 0,
                i => PreRun = i > 0,
                () => _systemPacket.PreRun,
                i => _systemPacket.PreRun = (byte)i);

            _instrumentInformation.Updated += PacketUpdated;
            _mapper[_instrumentInformation].AddMap(() => FrontDetector,
                d => FrontDetector = d,
                () => _instrumentInformation.FrontDetector,
                d => _instrumentInformation.FrontDetector = d);
            _mapper[_instrumentInformation].AddMap(() => BackDetector,
                d => BackDetector = d,
                () => _instrumentInformation.BackDetector,
                d => _instrumentInformation.BackDetector = d);
            _mapper[_instrumentInformation].AddMap(() => AuxDetector,
                d => AuxDetector = d,
                () => _instrumentInformation.AuxDetector,
                d => _instrumentInformation.AuxDetector = d);
            _mapper[_instrumentInformation].AddMap(() => Inlet1Column,
                d => Inlet1Column = d,
                () => _instrumentInformation.Inlet1Column,
                d => _instrumentInformation.Inlet1Column = d);
            _mapper[_instrumentInformation].AddMap(() => Inlet2Column,
                d => Inlet2Column = d,
                () => _instrumentInformation.Inlet2Column,
                d => _instrumentInformation.Inlet2Column = d);
            _mapper[_instrumentInformation].AddMap(() => Inlet3Column,
                d => Inlet3Column = d,
                () => _instrumentInformation.Inlet3Column,
                d => _instrumentInformation.Inlet3Column = d);
            // In an unchecked context the (byte) cast keeps only the low 8 bits, so a count of 256
            // would be stored as 0. The same holds for AuxEpcQuantity.
            _mapper[_instrumentInformation].AddMap(() => ValveQuantity,
                d => ValveQuantity = d,
                () => _instrumentInformation.ValveQuantity,
                d => _instrumentInformation.ValveQuantity = (byte)d);
            _mapper[_instrumentInformation].AddMap(() => AuxEpcQuantity,
                d => AuxEpcQuantity = d,
                () => _instrumentInformation.AuxEpcQuantity,
                d => _instrumentInformation.AuxEpcQuantity = (byte)d);
            _mapper[_instrumentInformation].AddMap(() => Autosampler1,
                d => Autosampler1 = d,
                () => _instrumentInformation.Autosampler1,
                d => _instrumentInformation.Autosampler1 = d);
            _mapper[_instrumentInformation].AddMap(() => Autosampler2,
                d => Autosampler2 = d,
                () => _instrumentInformation.Autosampler2,
                d => _instrumentInformation.Autosampler2 = d);

            FlatParams = new FlatParams(this, instrument);
        }

        /// <summary>
        /// Packets yields only the system packet, so the instrument-information handler has to be
        /// removed on its own line. Without both removals, the packets keep this object reachable
        /// through their Updated handlers.
        /// </summary>
        public void Dispose()
        {
            Packets.ProcessAll(p => { p.Updated -= PacketUpdated; });
            _instrumentInformation.Updated -= PacketUpdated;
        }

        /// <summary>
        /// Both packets share this handler. The sender selects its own maps, so an update to one
        /// packet refreshes only the properties tied to that packet.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
        }

        public IEnumerable<IPacket> Packets
        {
            get
            {
                yield return _systemPacket;
            }
        }

        public FlatParams FlatParams { get; private set; }

        public IEnumerable<IDevicePart> DeviceParts { get; private set; }

        public bool IsReady => true;

        /// <summary>
        /// Because this is an iterator, the ToMember copy runs only when enumeration starts. The
        /// packet reflects the properties at that moment, and nothing is copied if the caller never
        /// enumerates.
        /// </summary>
        public IEnumerable<IPacket> TransferConfig()
        {
            _mapper[_systemPacket].ToMember();
            yield return _systemPacket;
        }

        /// <summary>
        /// Sends the same system packet as TransferConfig, so a mode transfer also carries the
        /// pressure unit and pre-run flag.
        /// </summary>
        public IEnumerable<IPacket> TransferMode()
        {
            _mapper[_systemPacket].ToMember();
            yield return _systemPacket;
        }

        public string Id => "C";

        public int Number => 1;

        [AssignedParameter]
        public PressureUnits PressureUnit
        {
            get => _pressureUnit;
            set
            {
                // Pressure is named as well because its text is derived from PressureUnit.
                SetProperty(ref _pressureUnit, value, PressureUnitPropertyName, nameof(Pressure));
                // The event fires on every set, including when a packet update writes the same
                // unit again, and it passes the current unit to subscribers.
                RaisePressureUnitsUpdated();

            }   
        }

        [AssignedParameter]
        public bool PreRun { 
            get => _preRun;
            set => SetProperty(ref _preRun, value, PreRunPropertyName);
        }

        public event Action<PressureUnits> PressureUnitsUpdated;

        protected virtual void RaisePressureUnitsUpdated()
        {
            PressureUnitsUpdated?.Invoke(PressureUnit);
        }

        public string Pressure => PressureUnit.ToString() ?? "";

        public string Vacuum { get; set; }

        public int VacuumIndex { get; set; }

        public int PressureIndex { get; set; }

        public string Temperature { get; private set; }

        public int TemperatureIndex { get; set; }

        /// <summary>
        /// The measured parameters are filled only from updates to the instrument-information
        /// packet. This class never copies them into a packet or transfers them.
        /// </summary>
        [MeasuredParameter]
        public DetectorType FrontDetector
        {
            get => _frontDetector;
            set => SetProperty(ref _frontDetector, value, FrontDetectorPropertyName);
        }

        [MeasuredParameter]
        public DetectorType BackDetector
        {
            get => _backDetector;
            set => SetProperty(ref _backDetector, value, BackDetectorPropertyName);
        }

        [MeasuredParameter]
        public DetectorType AuxDetector
        {
            get => _auxDetector;
            set => SetProperty(ref _auxDetector, value, AuxDetectorPropertyName);
        }

        [MeasuredParameter]
        public ColumnType Inlet1Column
        {
            get => _inlet1Column;
            set => SetProperty(ref _inlet1Column, value, Inlet1ColumnPropertyName);
        }

        [MeasuredParameter]
        public ColumnType Inlet2Column
        {
            get => _inlet2Column;
            set => SetProperty(ref _inlet2Column, value, Inlet2ColumnPropertyName);
        }

        [MeasuredParameter]
        public int ValveQuantity
        {
            get => _valveQuantity;
            set => SetProperty(ref _valveQuantity, value, ValveQuantityPropertyName);
        }

        [MeasuredParameter]
        public int AuxEpcQuantity
        {
            get => _auxEpcQuantity;
            set => SetProperty(ref _auxEpcQuantity, value, AuxEpcQuantityPropertyName);
        }

        [MeasuredParameter]
        public AutosamplerType Autosampler1
        {
            get => _autosampler1;
            set => SetProperty(ref _autosampler1, value, Autosampler1PropertyName);
        }

        [MeasuredParameter]
        public AutosamplerType Autosampler2
        {
            get => _autosampler2;
            set => SetProperty(ref _autosampler2, value, Autosampler2PropertyName);
        }

        [MeasuredParameter]
        public ColumnType Inlet3Column
        {
            get => _inlet3Column;
            set => SetProperty(ref _inlet3Column, value, Inlet3ColumnPropertyName);
        }
    }
}
