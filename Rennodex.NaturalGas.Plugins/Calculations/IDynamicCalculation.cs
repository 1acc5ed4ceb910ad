namespace Rennodex.NaturalGas.Calculations
{
    /// <summary>
    /// A calculation the natural-gas host loads: it sets itself up on the host's data (dialog, or
    /// a preset in batch mode) and then runs and writes its reports.
    /// </summary>
    public interface IDynamicCalculation
    {
        CalculationDescription Description { get; }

        bool SetupCalculation(CalculationSetupData sdta);

        bool StartCalculation(CalculationSetupData sdta);
    }
}
