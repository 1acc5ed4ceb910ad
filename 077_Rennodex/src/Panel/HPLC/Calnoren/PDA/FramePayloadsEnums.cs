/*
 * Keeps the detector's packet codes as uint constants in the nested Codes class. There are on/off
 * pairs for the shutter, the filter and both lamps, plus codes for bandwidth, calibration
 * coefficient reading, lamp times and fault switch state.
 */
namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Packet codes of the diode array detector, as the detector's status frames carry them.
    /// </summary>
    public static class FramePayloadsEnums
    {
        public static class Codes
        {
            /// <summary>
            /// Each on/off pair sits at consecutive codes, with the off code one above the on code:
            /// for example 0x0B/0x0C for the shutter and 0x11/0x12 for the tungsten lamp.
            /// </summary>
            public const uint GPCPacket_ShutterOn = 0x0B;
            public const uint GPCPacket_ShutterOff = 0x0C;
            public const uint GPCPacket_FilterOn = 0x0D;
            public const uint GPCPacket_FilterOff = 0x0E;
            public const uint GPCPacket_DeuteriumOn = 0x0F;
            public const uint GPCPacket_DeuteriumOff = 0x10;
            public const uint GPCPacket_TungstenOn = 0x11;
            public const uint GPCPacket_TungstenOff = 0x12;
            public const uint GPCPacket_Mon_SetBandwidth = 0x13;
            /// <summary>
            /// From here the codes are no longer consecutive, so none can be derived from its
            /// neighbour.
            /// </summary>
            public const uint GPCPacket_CalibrationCoeffsRead = 0x27;
            public const uint GPCPacket_DeuteriumLampTime = 0x2C;
            public const uint GPCPacket_TungstenLampTime = 0x3D;
            public const uint GPCPacket_FaultSwitchState = 0x58;
        }
    }
}
