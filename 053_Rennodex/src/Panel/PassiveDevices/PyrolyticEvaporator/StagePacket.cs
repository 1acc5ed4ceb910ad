/*
 * Holds a stage byte and an accident byte with change notification. Serialize moves Stage and then
 * Accident through the wrapper, and it raises nothing after a read.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    public class StagePacket : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte ID = 0x02;

        public void Serialize(Wrapper wrapper)
        {
            // The byte order is Stage and then Accident.
            wrapper.AsByte(() => Stage, (b) => Stage = b);
            wrapper.AsByte(() => Accident, (b) => Accident = b);
        }
        public const string StagePropertyName = "Stage";
        private byte _stage;

        public const string AccidentPropertyName = "Accident";
        private byte _accident;

        public byte Stage
        {
            get { return _stage; }
            set { SetProperty(ref _stage, value, StagePropertyName); }
        }

        public byte Accident
        {
            get { return _accident; }
            set { SetProperty(ref _accident, value, AccidentPropertyName); }
        }

        /// <summary>
        /// Reports 0x02 through a public property, not an explicit implementation.
        /// </summary>
        public byte Id => ID;
        public byte MaxLength { get; private set; }

        public event EventHandler Updated;
    }
}
