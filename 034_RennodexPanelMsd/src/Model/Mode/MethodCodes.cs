namespace Rennodex.Panel.MSD.Model.Mode
{
    /// <summary>
    /// Ionization codes as IonizationTypePacket.Code carries them: the letter of the type.
    /// </summary>
    public partial class IonizationType
    {
        public const byte EII = (byte)'E';
        public const byte CII = (byte)'C';
        public const byte ChemicalIonization = CII;
    }

    /// <summary>
    /// Values of MethodPacket.ScanFormat (0 centroids with profile, 1 centroids, 2 profile, 3 raw).
    /// </summary>
    public enum ScanFormat : byte
    {
        Hybrid = 0,
        Centroid = 1
    }

    /// <summary>
    /// Values of MethodScan.IonizationPolarity: the character code of the sign.
    /// </summary>
    public enum IonizationPolarity : byte
    {
        Negative = (byte)'-'
    }
}
