/*
 * A readable method packet that inherits every field and all serialization from
 * MethodPacketWritable. The only change is its id, 0x05.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    public class MethodPacketReadable : MethodPacketWritable
    {
        private const byte ID = 0x05;

        /// <summary>
        /// Overriding Id lets this packet be told apart from the writable base.
        /// </summary>
        public override byte Id
        {
            get
            {
                return ID;
            }
        }
    }
}
