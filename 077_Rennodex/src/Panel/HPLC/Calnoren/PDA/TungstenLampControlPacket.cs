/*
 * Builds commands for the tungsten lamp, with the constructor choosing the code. No arguments
 * gives 0x19 with two parameters, two uint times give 0x3D, and a bool gives 0x11 for on or 0x12
 * for off with no parameters. Serialize writes the header, adds both times only under 0x3D, and
 * then pads with zeros up to offset 824.
 */
using System;
using Rennodex.Panel.HPLC.Calnoren.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Управление лампой
    /// </summary>
    public class TungstenLampControlPacket : HeaderPacket
    {
        /// <summary>
        /// These are set only by the two-time constructor; the other constructors leave both at
        /// zero.
        /// </summary>
        private uint _tungstenLampUseTime;
        private uint _tungstenLampTime;

        /// <summary>
        /// Управление лампой
        /// </summary>
        public TungstenLampControlPacket()
            : base(0x19, requestParamsCount: 2, nameof(TungstenLampControlPacket))
        {
            _tungstenLampUseTime = 0;
            _tungstenLampTime = 0;
        }

        /// <summary>
        /// Управление лампой
        /// </summary>
        public TungstenLampControlPacket(uint tungstenLampUseTime, uint tungstenLampTime)
            : base(0x3D, requestParamsCount: 2, nameof(TungstenLampControlPacket))
        {
            _tungstenLampUseTime = tungstenLampUseTime;
            _tungstenLampTime = tungstenLampTime;
        }

        /// <summary>
        /// Управление лампой
        /// </summary>
        public TungstenLampControlPacket(bool isTungstenLampOn)
            : base(Convert.ToUInt32(isTungstenLampOn ? 0x11 : 0x12), 0, nameof(TungstenLampControlPacket))
        {
            _tungstenLampUseTime = 0;
            _tungstenLampTime = 0;
        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // For 0x19, 0x11 and 0x12, only the header and padding are written.
            if (0x3D == ((IPacket)this).Code)
            {
                // Use time precedes lamp time on the wire.
                wrapper.AsSingle(() => _tungstenLampUseTime, v => _tungstenLampUseTime = v);
                wrapper.AsSingle(() => _tungstenLampTime, v => _tungstenLampTime = v);
            }

            var padSize = 824 - wrapper.Position;

            //Заполнение пакета нулями
            wrapper.AsBytes(
                (int)padSize,
                () => new byte[padSize],
                v => { });
        }
    }
}
