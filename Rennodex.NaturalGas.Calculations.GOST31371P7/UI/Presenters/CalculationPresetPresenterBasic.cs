using System;
using System.ComponentModel;
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Presenters
{
    /// <summary>
    /// Property-grid view of a GOST 31371.7-family preset: m_options is edited, m_refoptions holds
    /// the defaults of the same preset type that the ShouldSerialize methods compare with.
    /// </summary>
    [TypeConverter(typeof(SortableTypeConverter))]
    public class CalculationPresetPresenterBasic : ICalculationPresetPresenter
    {
        protected CalculationPreset71P7 m_options;
        protected CalculationPreset71P7 m_refoptions;
        private readonly CalculationSetupData m_csdata;

        public CalculationPresetPresenterBasic(CalculationPreset71P7 options, CalculationSetupData csdata)
        {
            m_options = options;
            m_csdata = csdata;
            m_refoptions = (CalculationPreset71P7)Activator.CreateInstance(options.GetType(), csdata);
        }

        public CalculationSetupData GetSetupData()
        {
            return m_csdata;
        }
    }

    /// <summary>
    /// Presenter of presets that also carry the GOST 31369 options.
    /// </summary>
    public class CalculationPresetPresenterBasic69 : CalculationPresetPresenterBasic
    {
        public CalculationPresetPresenterBasic69(CalculationPreset71P7 options, CalculationSetupData csdata)
            : base(options, csdata)
        {
        }
    }
}
