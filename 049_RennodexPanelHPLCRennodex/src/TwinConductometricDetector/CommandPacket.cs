/*
 * Command packet for the twin conductometric detector, with id 7 by default. Serialize walks the
 * cell number, the command byte and a 16-bit analysis time in that fixed order using getter/setter
 * pairs, so one method both writes and reads the layout. After a read through ReaderWrapper it
 * raises Updated once all three fields are filled.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
   public class CommandPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        private byte _id = 7;

        private byte _command;
        private byte _numCell;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell= b);
            wrapper.AsByte(() => Command, anlTime => Command = anlTime );
            // Takes two bytes, unlike the single-byte fields before it; reordering these calls
            // changes the byte layout.
            wrapper.AsUInt16(() => AnalysisTime, u => AnalysisTime = u);

            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [AssignedParameter]
        public byte Command
        {
            get { return _command; }
            set
            {
                _command = value;
                // Raises PropertyChanged on every assignment, even when the value is unchanged,
                // unlike the properties based on SetProperty.
                RaisePropertyChanged("Command");
            }
        }

       [IgnoreParameter]
       public byte NumCell
       {
           get { return _numCell; }
           set { SetProperty(ref _numCell, value); }
       }

       public event Action<IUpdatablePacket> Updated;

       public static string AnalysisTimePropertyName = "AnalysisTime";

       private ushort _analysisTime;

       public ushort AnalysisTime
       {
           get { return _analysisTime; }
           set { SetProperty(ref _analysisTime, value, AnalysisTimePropertyName); }
       }

       protected virtual void RaiseUpdated()
       {
           var handler = Updated;
           if (handler != null)
           {
               handler(this);
           }
       }
    }
}
