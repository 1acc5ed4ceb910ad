/*
 * Exposes the settings of a CalculationPreset71P1R for editing in a property grid. Each public
 * property reads and writes straight through to the wrapped options, while attributes set its
 * category, order, caption and converter. Each paired ShouldSerialize method compares the edited
 * options with the reference options held by the base presenter, so a value counts as changed only
 * when it differs from the reference. Both option objects must actually be CalculationPreset71P1R,
 * because the typed accessors cast them.
 */
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Presenters;
using Rennodex.NaturalGas.UI.Design;
using System.ComponentModel;
using System.Drawing.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Presenters
{
    /// <summary>
    /// presenter for CalculationPreset71P1R
    /// </summary>
    [TypeConverter(typeof(Rennodex.NaturalGas.UI.Design.SortableTypeConverter))]
    [ExpandedCategory("3. Контроль оптимального уравнения регрессии")]
    public class CalculationPresetPresenter71P1R : CalculationPresetPresenterBasic
    {
        /// <summary>
        /// Every property's Category attribute uses this constant, so all the properties appear in
        /// one group, the same group that the class-level ExpandedCategory names.
        /// </summary>
        protected const string CategoryCalculationOptions71P1R = "3. Контроль оптимального уравнения регрессии";

        /// <summary>
        /// The cast runs on every access, so a preset of another type passed to the constructor
        /// fails only when a 71P1R-specific property is first read or written.
        /// </summary>
        private CalculationPreset71P1R m__options
        { get { return (CalculationPreset71P1R)m_options; } }
        private CalculationPreset71P1R m__refoptions
        { get { return (CalculationPreset71P1R)m_refoptions; } }

        public CalculationPresetPresenter71P1R(CalculationPreset71P7 options, CalculationSetupData csdata)
            : base(options, csdata)
        { }

        #region акты градуировки
        /// <summary>
        /// Наборы справочных данных из справочника
        /// </summary>
        [PropertyOrder(1)]
        [TypeConverter(typeof(ReferenceSetPathConverter))]
        [Editor(typeof(ReferenceSetSelector), typeof(UITypeEditor))]
        [Category(CategoryCalculationOptions71P1R)]
        [DisplayName("Набор справочных данных")]
        [Description("Путь к файлу с набором справочных данных")]
        public string ReferenceSetPath
        {
            // No cast is needed here, because ReferenceSetPath is reached directly on m_options.
            get { return m_options.ReferenceSetPath; }
            set { m_options.ReferenceSetPath = value; }
        }
        /// <summary>
        /// These methods follow the ShouldSerializeX naming that the property grid and designer
        /// serialization look up by reflection; false means the value equals the reference.
        /// </summary>
        public bool ShouldSerializeReferenceSetPath()
        { return m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath; }
        #endregion

		#region акты градуировки
        /// <summary>
        /// Критерий для проверки выбросов
        /// </summary>
        [Category(CategoryCalculationOptions71P1R)]
        [PropertyOrder(2)]
        [DisplayName("Критерий для проверки выбросов")]
        [Description("Критерий для проверки выбросов")]
        [TypeConverter(typeof(EjectCheckTypeConverter))]
        public EjectCheck EjectCheckGrad
        {
            get { return m__options.EjectCheckGrad; }
            set { m__options.EjectCheckGrad = value; }
        }
        public bool ShouldSerializeEjectCheckGrad()
        { return m__options.EjectCheckGrad != m__refoptions.EjectCheckGrad; }
        /// <summary>
        /// доверительная вероятность
        /// </summary>
        [Category(CategoryCalculationOptions71P1R)]
        [PropertyOrder(3)]
        [TypeConverter(typeof(AlphaTypeConverter))]
        [DisplayName("Доверительная вероятность")]
        [Description("Доверительная вероятность для расчета")]
        public AlphaSize AlphaSize
        {
            get { return m__options.AlphaSize; }
            set { m__options.AlphaSize = value; }
        }
        public bool ShouldSerializeAlphaSize()
        { return m__options.AlphaSize != m__refoptions.AlphaSize; }
        /// <summary>
        /// корректировка градуировочных данных
        /// </summary>
        [Category(CategoryCalculationOptions71P1R)]
        [PropertyOrder(4)]
        [TypeConverter(typeof(TypeConverterBoolean))]
        [DisplayName("Исправлять уравнения регрессии")]
        [Description("Исправлять уравнения регрессии в Хроматэк Аналитике")]
        public bool CorrectInAnalytic
        {
            get { return m__options.CorrectInAnalytic; }
            set { m__options.CorrectInAnalytic = value; }
        }
        /// <summary>
        /// проверка необходимости сохранения
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeCorrectInAnalytic()
        {
            // This uses the same comparison as the other ShouldSerialize methods, applied to the
            // flag for correcting regression equations.
            return m__options.CorrectInAnalytic != m__refoptions.CorrectInAnalytic;
        }
        #endregion
    }
}
