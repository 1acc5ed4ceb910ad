/*
 * Models one numbered column whose geometry and connections are mirrored into two packets
 * addressed by that number. The constructor stamps the number into each packet and registers maps
 * between the properties and the packet fields. Each packet's Updated event copies its fields into
 * the properties, and TransferConfig copies the properties into both packets before yielding them.
 * There is no mode packet and no device part, so TransferMode and DeviceParts return null. Dispose
 * has to run so the packet handlers are detached.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Model
{
    internal class Column : NotifyPropertyChanged, INamedDevice, IConfigDevice, IModeDevice
    {
        /// <summary>
        /// Keyed by packet, so each packet's maps are applied separately when that packet updates
        /// or is transferred.
        /// </summary>
        private readonly PropertyMapper _mapper;
        private readonly ColumnTypePacket _columnTypePacket;
        private readonly ColumnConnectngSetupPacket _columnConnectingSetupPacket;

        public const string ColumnGroupPropertyName = "ColumnGroup";
        private int _columnGroup;
        public const string ColumnFilmThicknessPropertyName = "ColumnFilmThickness";
        private double _columnFilmThickness;
        public const string ColumnLengthPropertyName = "ColumnLength";
        private double _columnLength;
        public const string ColumnIdPropertyName = "ColumnID";
        private double _columnId;
        public const string ColumnInletPropertyName = "ColumnInlet";
        private InletPosition _columnInlet;
        public const string ColumnDetectorPropertyName = "ColumnDetector";
        private DetectorPosition _columnDetector;
        public const string ColumnOutletPressurePropertyName = "ColumnOutletPressure";
        private ColumnOutletPressure _columnOutletPressure;

        /// <summary>
        /// The number goes into both packets only here. Number has a private setter and nothing
        /// else in the class rewrites the packet fields, so a column keeps its address for its
        /// lifetime.
        /// </summary>
        internal Column(int number, Instrument instrument)
        {
            _mapper = new PropertyMapper();

            Number = number;

            FlatParams = new FlatParams(this, instrument);

            // The number is cast to byte, so in an unchecked context only its low 8 bits reach the
            // packet. Column 1 goes out as 1, but 257 would also go out as 1.
            _columnTypePacket = new ColumnTypePacket() { ColumnNumber = (byte)number };
            _columnTypePacket.Updated += PacketUpdated;
            // ColumnGroup is an int here but is written into the packet as a byte, so group values
            // above 255 do not round-trip.
            _mapper[_columnTypePacket].AddMap(() => ColumnGroup,
                i => ColumnGroup = i,
                () => _columnTypePacket.ColumnGroupNo,
                i => _columnTypePacket.ColumnGroupNo = (byte)i);
            _mapper[_columnTypePacket].AddMap(() => ColumnFilmThickness,
                i => ColumnFilmThickness = i,
                () => _columnTypePacket.ColumnFilmThickness,
                i => _columnTypePacket.ColumnFilmThickness = i);
            _mapper[_columnTypePacket].AddMap(() => ColumnLength,
                i => ColumnLength = i,
                () => _columnTypePacket.ColumnLength,
                i => _columnTypePacket.ColumnLength = i);
            _mapper[_columnTypePacket].AddMap(() => ColumnID,
                i => ColumnID = i,
                () => _columnTypePacket.ColumnId,
                i => _columnTypePacket.ColumnId = i);

            _columnConnectingSetupPacket = new ColumnConnectngSetupPacket() { Column = (byte)number };
            _columnConnectingSetupPacket.Updated += PacketUpdated;
            _mapper[_columnConnectingSetupPacket].AddMap(() => ColumnInlet,
                v => ColumnInlet = v,
                () => _columnConnectingSetupPacket.Inlet,
                v => _columnConnectingSetupPacket.Inlet = v);
            _mapper[_columnConnectingSetupPacket].AddMap(() => ColumnDetector,
                v => ColumnDetector = v,
                () => _columnConnectingSetupPacket.Detector,
                v => _columnConnectingSetupPacket.Detector = v);
            _mapper[_columnConnectingSetupPacket].AddMap(() => ColumnOutletPressure,
                v => ColumnOutletPressure = v,
                () => _columnConnectingSetupPacket.ColumnOutletPressure,
                v => _columnConnectingSetupPacket.ColumnOutletPressure = v);
        }

        /// <summary>
        /// Unsubscribes from both packets listed in Packets. Without this, the packets keep
        /// references to the column through their Updated handlers.
        /// </summary>
        public void Dispose()
        {
            Packets.ProcessAll(p => { p.Updated -= PacketUpdated; });
        }

        /// <summary>
        /// Both packets share this handler. The sender picks which group of maps runs, so an update
        /// to the type packet leaves the connection properties untouched.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
        }

        public IEnumerable<IPacket> Packets
        {
            get
            {
                yield return _columnConnectingSetupPacket;
                yield return _columnTypePacket;
            }
        }

        public FlatParams FlatParams { get; private set; }

        public IEnumerable<IDevicePart> DeviceParts => null;

        public bool IsReady => true;

        /// <summary>
        /// Copies into both packets before yielding either one, and as an iterator it does so only
        /// once enumeration begins. The type packet is yielded first, which is the reverse of the
        /// order in Packets.
        /// </summary>
        public IEnumerable<IPacket> TransferConfig()
        {
            _mapper[_columnTypePacket].ToMember();
            _mapper[_columnConnectingSetupPacket].ToMember();
            yield return _columnTypePacket;
            yield return _columnConnectingSetupPacket;
        }

        /// <summary>
        /// A column has no mode packet, so callers get null rather than an empty sequence.
        /// </summary>
        public IEnumerable<IPacket> TransferMode() => null;

        public string Id => "J";

        public int Number { get; private set; }

        /// <summary>
        /// Every assigned parameter here maps to one of the two packets, so TransferConfig sends
        /// them all back to the instrument.
        /// </summary>
        [AssignedParameter]
        public int ColumnGroup
        {
            get => _columnGroup;
            set => SetProperty(ref _columnGroup, value, ColumnGroupPropertyName);
        }

        [AssignedParameter]
        public double ColumnFilmThickness
        {
            get => _columnFilmThickness;
            set => SetProperty(ref _columnFilmThickness, value, ColumnFilmThicknessPropertyName);
        }

        [AssignedParameter]
        public double ColumnLength
        {
            get => _columnLength;
            set => SetProperty(ref _columnLength, value, ColumnLengthPropertyName);
        }

        [AssignedParameter]
        public double ColumnID
        {
            get => _columnId;
            set => SetProperty(ref _columnId, value, ColumnIdPropertyName);
        }

        [AssignedParameter]
        public InletPosition ColumnInlet
        {
            get => _columnInlet;
            set => SetProperty(ref _columnInlet, value, ColumnInletPropertyName);
        }

        [AssignedParameter]
        public DetectorPosition ColumnDetector
        {
            get => _columnDetector;
            set => SetProperty(ref _columnDetector, value, ColumnDetectorPropertyName);
        }

        [AssignedParameter]
        public ColumnOutletPressure ColumnOutletPressure
        {
            get => _columnOutletPressure;
            set => SetProperty(ref _columnOutletPressure, value, ColumnOutletPressurePropertyName);
        }
    }
}
