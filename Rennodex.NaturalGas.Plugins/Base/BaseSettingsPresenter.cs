using System;
using System.ComponentModel;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Plugins.Base
{
    /// <summary>
    /// Property-grid view of settings T: m_options is edited, m_refoptions holds the defaults of T
    /// that the ShouldSerialize methods compare with.
    /// </summary>
    [TypeConverter(typeof(SortableTypeConverter))]
    public class BaseSettingsPresenter<T> : ICalculationPresetPresenter where T : BaseSettings
    {
        protected T m_options;
        protected T m_refoptions;
        private readonly CalculationSetupData m_csdata;

        public BaseSettingsPresenter(T options, CalculationSetupData csdata)
        {
            m_options = options;
            m_csdata = csdata;
            m_refoptions = (T)Activator.CreateInstance(options.GetType(), csdata);
        }

        public CalculationSetupData GetSetupData()
        {
            return m_csdata;
        }
    }
}
