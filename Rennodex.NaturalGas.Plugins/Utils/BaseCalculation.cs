using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.Plugins.Base;

namespace Rennodex.NaturalGas.Plugins.Utils
{
    /// <summary>
    /// A calculation over the result of a setup: the injections checked, all of the project, the
    /// settings.
    /// </summary>
    public abstract class BaseCalculation<T> where T : BaseSettings
    {
        public CalculationData Data { get; private set; }
        public InjectionList CheckChroms { get; private set; }
        public InjectionList AllChroms { get; private set; }
        public T Settings { get; private set; }

        protected BaseCalculation(CalculationData data)
        {
            Data = data;
            CheckChroms = data.InjectionsUsed;
            AllChroms = data.InjectionsFull;
            Settings = (T)data.Options;
        }
    }
}
