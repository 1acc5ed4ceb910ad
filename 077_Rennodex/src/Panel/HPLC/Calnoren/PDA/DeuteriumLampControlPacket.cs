/*
 * Builds commands for the deuterium lamp, with the constructor choosing the command code. No
 * arguments gives 0x18 with two parameters, two uint times give 0x2C, and a bool gives 0x0F for on
 * or 0x10 for off with no parameters. Serialize writes the header, adds the two time values only
 * for code 0x2C, and then zero-pads up to offset 824.
 */
using System;
using Rennodex.Panel.HPLC.Calnoren.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Управление дейтериевой лампой
    /// </summary>
    public class DeuteriumLampControlPacket : HeaderPacket
    {
        /// <summary>
        /// These are written only under code 0x2C; the other constructors leave both at zero.
        /// </summary>
        private uint _deuteriumLampUseTime;
        private uint _deuteriumLampTime; 

        /// <summary>
        /// Управление дейтериевой лампой
        /// </summary>
        public DeuteriumLampControlPacket()
            : base(0x18, requestParamsCount: 2, nameof(DeuteriumLampControlPacket))
        {
            _deuteriumLampUseTime = 0;
            _deuteriumLampTime = 0;
        }

        /// <summary>
        /// Управление дейтериевой лампой
        /// </summary>
        public DeuteriumLampControlPacket(uint deuteriumLampUseTime, uint deuteriumLampTime)
            : base(0x2C, requestParamsCount: 2, nameof(DeuteriumLampControlPacket))
        {
            _deuteriumLampUseTime = deuteriumLampUseTime;
            _deuteriumLampTime = deuteriumLampTime;
        }

        /// <summary>
        /// Управление дейтериевой лампой
        /// </summary>
        public DeuteriumLampControlPacket(bool isDeuteriumLampOn)
            : base(Convert.ToUInt32(isDeuteriumLampOn ? 0x0F : 0x10), 0, nameof(DeuteriumLampControlPacket))
        {
            _deuteriumLampUseTime = 0;
            _deuteriumLampTime = 0;
        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // For codes 0x18, 0x0F and 0x10, nothing follows the header except padding.
            if (0x2C == ((IPacket) this).Code)
            {
                // Use time goes first and lamp time second; this order is the wire layout.
                wrapper.AsSingle(() => _deuteriumLampUseTime, v => _deuteriumLampUseTime = v);
                wrapper.AsSingle(() => _deuteriumLampTime, v => _deuteriumLampTime = v);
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
