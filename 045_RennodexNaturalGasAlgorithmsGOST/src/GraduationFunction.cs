namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Codes of the graduation function a component carries in AnalyseComponent.Function; the host
    /// passes its calibration-function type as this number (-1: no function).
    /// </summary>
    public static class GraduationFunction
    {
        /// <summary>
        /// Linear through zero: amount = factor · response / volume.
        /// </summary>
        public const int Linear = 0;
    }
}
