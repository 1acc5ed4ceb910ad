/*
 * Describes one progress report for the pump's step program under packet Id 0x05: step count,
 * current step number, a signed 32-bit motor position and the valve state. Serialize moves these
 * through a Wrapper in a fixed order. After a read through a ReaderWrapper has assigned every
 * field, it raises Updated so listeners can treat the four values as one snapshot. Individual
 * properties still raise change notifications as each is set during that read.
 */
#region

using System;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Helpers;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    public class ModeIIIPacket : NotifyPropertyChanged, IPacket
    {
        #region Constants

        private const byte Id = 0x05;

        #endregion

        #region Private Fields

        private byte _stepCount;
        private byte _stepNumber;
        private int _motorPosition;
        private ValvesState _valveState;

        #endregion

        #region IBinarySerializable Implementation

        /// <summary>
        /// Layout is byte StepCount, byte StepNumber, Int32 MotorPosition, then ValveState as one
        /// byte. Changing the order changes the format in both directions.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => StepCount, b => StepCount = b);
            wrapper.AsByte(() => StepNumber, b => StepNumber = b);
            wrapper.AsInt32(() => MotorPosition, i => MotorPosition = i);
            wrapper.AsByte(() => ValveState, b => ValveState = b);

            // Raised only after all four setters have run, so handlers never see a half-filled
            // packet. Writing through any other wrapper leaves Updated silent.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        #endregion

        #region IPacket Implementation

        public event EventHandler Updated;

        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }

        byte IPacket.Id
        {
            get { return Id; }
        }

        #endregion

        #region Public Properties

        public byte StepCount
        {
            get { return _stepCount; }
            set { SetProperty(ref _stepCount, value); }
        }

        public byte StepNumber
        {
            get { return _stepNumber; }
            set { SetProperty(ref _stepNumber, value); }
        }

        public int MotorPosition
        {
            get { return _motorPosition; }
            set
            {
                // Notifies under the name held in the public static MotorPositionPropertyName, so
                // listeners that filter by name should compare against that field.
                SetProperty(ref _motorPosition, value, MotorPositionPropertyName);
            }
        }

        public static string MotorPositionPropertyName = "MotorPosition";

        public ValvesState ValveState
        {
            get { return _valveState; }
            set
            {
                // Uses ValveStatePropertyName the same way, so its value is the name announced for
                // every valve change.
                SetProperty(ref _valveState, value, ValveStatePropertyName);
            }
        }

        public static string ValveStatePropertyName = "ValveState";

        #endregion
    }
}
