/*
 * Models a numbered inlet as a container for a Heater and a Gas part. The inlet sends nothing
 * itself: Packets, TransferConfig and TransferMode return null, and IsReady is always true.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Model
{
    class Inlet : NotifyPropertyChanged, INamedDevice
    {
        public Inlet(Instrument instrument,int number, InstrumentInformationPacket instrumentInformationPacket, InstrumentSettings settings)
        {
            Number = number;
            // Number must be set before the Heater is created, because GetHeaterType reads it.
            // Numbers 1 and 2 give Inlet1 and Inlet2, and any other number gives AuxInlet.
            Heater = new Heater(GetHeaterType(), instrument, settings);

            // A number outside 1 to 3 creates no Gas and leaves it null, and DeviceParts then
            // yields that null as its second part.
            switch (number)
            {
                case 1:
                    Gas = new Gas(GasChannel.InletColumn1, GasChannel3.NAInletColumn1, GasChannelEx.InletColumn1, instrumentInformationPacket);
                    break;
                case 2:
                    Gas = new Gas(GasChannel.InletColumn2, GasChannel3.InletColumn2, GasChannelEx.InletColumn2, instrumentInformationPacket);
                    break;
                case 3:
                    Gas = new Gas(GasChannel.InletColumn3, GasChannel3.InletColumn3, GasChannelEx.InletColumn3, instrumentInformationPacket);
                    break;
            }
            FlatParams = new FlatParams(this, instrument);
        }

        public Gas Gas { get; private set; }
        public Heater Heater { get; private set; }
        
        protected Heaters GetHeaterType()
        {
            switch (Number)
            {
                case 1:
                    return Heaters.Inlet1;
                case 2:
                    return Heaters.Inlet2;

                default:
                    return Heaters.AuxInlet;
            }
        }
        
        public string Id { get { return "P"; } }
        public int Number { get; private set; }
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns null, not an empty sequence.
        /// </summary>
        public IEnumerable<IPacket> Packets
        {
            get
            {
                return null;
            }
        }
        
        #region Interfaces' members implementation

        public FlatParams FlatParams { get; private set; }

        #endregion

        /// <summary>
        /// Yields the heater first, then the gas.
        /// </summary>
        public IEnumerable<IDevicePart> DeviceParts
        {
            get
            {
                yield return Heater;
                yield return Gas;

            }
        }

        public bool IsReady { get { return true; } }

        public IEnumerable<IPacket> TransferConfig()
        {
            return null;
        }

        public IEnumerable<IPacket> TransferMode()
        {
            return null;
        }
  
    }
}
