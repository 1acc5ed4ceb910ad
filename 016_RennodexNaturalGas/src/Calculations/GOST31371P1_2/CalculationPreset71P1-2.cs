using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// типов измерений
    /// </summary>
    public enum MeasureType
    {
		/// <summary>
		/// равноточных
		/// </summary>
		Equally,
		/// <summary>
		/// неравноточных
		/// </summary>
		Nonequally
	}

    /// <summary>
    /// Установочные данные для расчета по ГОСТ 31371.1-2.2008 
    /// </summary>
    public class CalculationPreset71P1_2 : CalculationPreset71P7
    {
        /// <summary>
        /// Допустимые нормативы качества результатов градуировки
        /// </summary>
        public string GraduationInjectionOptimal { get; set; }
        /// <summary>
        /// Допустимые нормативы контроля стабильности градуировочной характеристики (ГХ)
        /// </summary>
        public string GSOInjections { get; set; }
		//расчет градуировочной характеристики
        /// <summary>
        /// доверительная вероятность контрольного испытания
        /// </summary>
        public AlphaSize AlphaSize { get; set; }
        /// <summary>
        /// Правило для проверки на выбросы в градуировочных данных
        /// </summary>
        public EjectCheck EjectCheckGrad { get; set; }
        /// <summary>
        /// корректировка уравнений в Аналитике
        /// </summary>
        public bool CorrectInAnalytic { get; set; }
        /// <summary>
        /// Правило для проверки на выбросы в экспериментальных данных
        /// </summary>
        public EjectCheck EjectCheckAnalyze { get; set; }

        /// <summary>
        /// тип измерений
        /// </summary>
        public MeasureType MeasureType { get; set; }

        /// <summary>
        /// Both this constructor and the one converting a CalculationPreset71P7 run Init, so either
        /// way the module's own options start from the same defaults.
        /// </summary>
        public CalculationPreset71P1_2(CalculationSetupData csdata) : base(csdata)
        { Init(); }

        /// <summary>
        /// Default values for every option this class adds. A new property must be set here and
        /// also copied in the copy constructor.
        /// </summary>
        private void Init()
        {
			GraduationInjectionOptimal = string.Empty;
			GSOInjections = string.Empty;
            // The 95% level is the default. KritValues.Initialize reads this value to choose the
            // Prob95 or the Prob99 column of the critical-value table.
            AlphaSize = AlphaSize.Alpha95;
            EjectCheckGrad = EjectCheck.Grubs1;
            CorrectInAnalytic = false;
            EjectCheckAnalyze = EjectCheck.Grubs1;
            MeasureType = MeasureType.Equally;
        }
        /// <summary>
        /// копировать экземпляр параметров расчета
        /// </summary>
        /// <param name="other"></param>
        public CalculationPreset71P1_2(CalculationPreset71P1_2 other) : base(other)
		{
			// Copies every option this class adds. A property left out here falls back to its
			// type's default in Clone, not to the Init default.
			GraduationInjectionOptimal = other.GraduationInjectionOptimal;
			GSOInjections = other.GSOInjections;
			AlphaSize = other.AlphaSize;
            EjectCheckGrad = other.EjectCheckGrad;
            CorrectInAnalytic = other.CorrectInAnalytic;
            EjectCheckAnalyze = other.EjectCheckAnalyze;
            MeasureType = other.MeasureType;
        }
        /// <summary>
        /// используется для конвертации из старой версии
        /// </summary>
        /// <param name="basePreset">базовый набор параметров</param>
        public CalculationPreset71P1_2(CalculationPreset71P7 basePreset) : base(basePreset)
        { Init(); }

        /// <summary>
        /// создание копии экземпляра
        /// </summary>
        /// <returns></returns>
		public override object Clone()
		{ return new CalculationPreset71P1_2(this); }

        /// <summary>
        /// отображаемое имя
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        { return PresetName ?? base.ToString(); }
    }
}
