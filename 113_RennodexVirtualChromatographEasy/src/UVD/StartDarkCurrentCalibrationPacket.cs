namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    /// <summary>
    /// Bare command that carries an id and no payload unless one is assigned.
    /// </summary>
    internal class StartDarkCurrentCalibrationPacket : CommandPacket
    {
        public override byte Id => 0x4C;
    }
}
