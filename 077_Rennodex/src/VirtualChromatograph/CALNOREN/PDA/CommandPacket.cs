/*
 * Describes the PDA command frame, code 0x30, whose single payload value picks a transmission
 * start, stop or single request from Mode. The mode travels as a float holding the enum's ordinal,
 * and the frame is zero-padded to FrameSize.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class CommandPacket : HeaderPacket
    {
        /// <summary>
        /// The wire value is the ordinal, so MwContinuousAbsorbanceTransmissionStart is 0 and None
        /// is 10; inserting a member renumbers all later ones.
        /// </summary>
        public enum Mode
        {
            MwContinuousAbsorbanceTransmissionStart,
            PdaCotinuousAbsorbanceTransmissionStart,
            AdContinuousVoltageTransmissionStart,
            MwAbsorbanceTransmissionStop,
            PdaAbsorbanceTransmissionStop,
            AdVoltageTransmissionStop,
            MwIntensityTransmission,
            PdaIntensityTransmission,
            MwAbsorbanceTransmission,
            PdaAbsorbanceTransmission,
            None
        }

        private Mode _mode;

        public CommandPacket(Mode mode) :
            base(code: 0x30, dataSize: 1, 
                id: nameof(CommandPacket))
        {
            _mode = mode;
        }

        public override void Serialize(Wrapper wrapper)
        {
            try
            {
                base.Serialize(wrapper);
                // Only the low byte of the code is compared.
                var cmd = (byte)((IPacket)this).Code;
                if (0x30 == cmd)
                {
                    // Writing casts the mode to int and then to float, so MwIntensityTransmission
                    // goes out as 6.0; a read value is rounded by Convert.ToInt32 and cast to Mode
                    // with no range check.
                    wrapper.AsSingle<float>(() => (int)CommandGatherData,
                                     v => CommandGatherData = (Mode)Convert.ToInt32(v));

                    var padSize = (int) (FrameSize - wrapper.Position);
                    wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
                }
            }
            catch(Exception e)
            {
                EventsLogger.Error(this, e, $"Position={wrapper.Position}, Cmd={_mode}");
            }
        }

        [AssignedParameter(Alias = "CommandGatherData")]
        public Mode CommandGatherData
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value);}
        }
    }
}
