namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    /// <summary>
    /// Bare command, identified solely by its id, with an empty body.
    /// </summary>
    internal class StartCalibrationPacket : CommandPacket
    {
        public override byte Id => 0x5E;
    }
}
