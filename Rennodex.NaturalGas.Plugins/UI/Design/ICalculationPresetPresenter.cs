using Rennodex.NaturalGas.Calculations;

namespace Rennodex.NaturalGas.UI.Design
{
    /// <summary>
    /// A settings presenter shown in the property grid; its editors reach the host's data through it.
    /// </summary>
    public interface ICalculationPresetPresenter
    {
        CalculationSetupData GetSetupData();
    }
}
