using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Доверительная вероятность
    /// </summary>
    public enum AlphaSize
    {
        /// <summary>
        /// Alpha95 selects the Prob95/Digits95 columns in KritValues.Initialize, and Alpha99
        /// selects Prob99/Digits99.
        /// </summary>
        Alpha95,
        Alpha99
    }

    /// <summary>
    /// Установочные данные для расчета по ГОСТ 31371.1R
    /// </summary>
    public class CalculationPreset71P1R : CalculationPreset71P7
    {
        /// <summary>
        /// доверительная вероятность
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
        /// Both this constructor and the one converting a CalculationPreset71P7 run Init, so the
        /// options this class adds always start from the same defaults.
        /// </summary>
        public CalculationPreset71P1R(CalculationSetupData csdata) : base(csdata)
        { Init(); }

        /// <summary>
        /// Default values for the options this class adds. Keep them in step with the copy
        /// constructor.
        /// </summary>
        private void Init()
        {
			AlphaSize = AlphaSize.Alpha95;
			EjectCheckGrad = EjectCheck.Grubs1;
			CorrectInAnalytic = false;
        }

		/// <summary>
		/// копировать экземпляр параметров расчета
		/// </summary>
        /// <param name="other"></param>
		public CalculationPreset71P1R(CalculationPreset71P1R other) : base(other)
		{
			// Copies every option this class adds. A property left out here is lost in Clone.
			AlphaSize = other.AlphaSize;
            EjectCheckGrad = other.EjectCheckGrad;
            CorrectInAnalytic = other.CorrectInAnalytic;
		}
        /// <summary>
        /// используется для конвертации из старой версии
        /// </summary>
        /// <param name="basePreset">базовый набор параметров</param>
        public CalculationPreset71P1R(CalculationPreset71P7 basePreset) : base(basePreset)
        { Init(); }

        /// <summary>
        /// создание копии экземпляра
        /// </summary>
        /// <returns></returns>
		public override object Clone()
		{ return new CalculationPreset71P1R(this); }

        /// <summary>
        /// отображаемое имя
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        { return PresetName ?? base.ToString(); }
    }
}
