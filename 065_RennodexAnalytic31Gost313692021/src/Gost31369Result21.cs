using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.Chromatogram.Model;
using Rennodex.ReportHelper;
using System;

namespace Rennodex.Analytic31.Gost31369_2021
{
	/// <summary>
	/// Параметры, вычисленные по ГОСТ 31369-2021
	/// </summary>
	[Serializable]
	public class Gost31369Result21
	{
		/// <summary>
		/// Молярная масса смеси
		/// </summary>
		public Gost31369Param MolarMass { get; set; }
		/// <summary>
		/// Молярная масса смеси по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param MolarMassExt { get; set; }
		/// <summary>
		/// Фактор суммированиия
		/// </summary>
		public DeltaValue SumFactor { get; set; }
		/// <summary>
		/// Фактор сжимаемости
		/// </summary>
		public Gost31369Param CompressFactor { get; set; }
		/// <summary>
		/// Высшая молярная теплота сгорания
		/// </summary>
		public Gost31369Param HighCombustionHeatMolar { get; set; }
		/// <summary>
		/// Высшая молярная теплота сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param HighCombustionHeatMolarExt { get; set; }
		/// <summary>
		/// Низшая молярная теплота сгорания
		/// </summary>
		public Gost31369Param LowCombustionHeatMolar { get; set; }
		/// <summary>
		/// Низшая молярная теплота сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param LowCombustionHeatMolarExt { get; set; }
		/// <summary>
		/// Высшая массовая теплота сгорания
		/// </summary>
		public Gost31369Param HighCombustionHeatMass { get; set; }
		/// <summary>
		/// Высшая массовая теплота сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param HighCombustionHeatMassExt { get; set; }
		/// <summary>
		/// Низшая массовая теплота сгорания
		/// </summary>
		public Gost31369Param LowCombustionHeatMass { get; set; }
		/// <summary>
		/// Низшая массовая теплота сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param LowCombustionHeatMassExt { get; set; }
		/// <summary>
		/// Высшая объемная теплота сгорания
		/// </summary>
		public Gost31369Param HighCombustionHeatVolume { get; set; }
		/// <summary>
		/// Высшая объемная теплота сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param HighCombustionHeatVolumeExt { get; set; }
		/// <summary>
		/// Низшая объемная теплота сгорания
		/// </summary>
		public Gost31369Param LowCombustionHeatVolume { get; set; }
		/// <summary>
		/// Низшая объемная теплота сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param LowCombustionHeatVolumeExt { get; set; }
		/// <summary>
		/// Абсолютная плотность
		/// </summary>
		public Gost31369Param DensityAbs { get; set; }
		/// <summary>
		/// Абсолютная плотность по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param DensityAbsExt { get; set; }
		/// <summary>
		/// Относительная плотность
		/// </summary>
		public Gost31369Param DensityRel { get; set; }
		/// <summary>
		/// Число Воббе по высшей удельной объемной теплоте сгорания
		/// </summary>
		public Gost31369Param HighWobbe { get; set; }
		/// <summary>
		/// Число Воббе по высшей удельной объемной теплоте сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param HighWobbeExt { get; set; }
		/// <summary>
		/// Число Воббе по низшей удельной объемной теплоте сгорания
		/// </summary>
		public Gost31369Param LowWobbe { get; set; }
		/// <summary>
		/// Число Воббе по низшей удельной объемной теплоте сгорания по пределам (мин., макс.)
		/// </summary>
		public Gost31369Param LowWobbeExt { get; set; }
		/// <summary>
		/// Информационные сообщения
		/// </summary>
		public Cells Messages { get; set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		public Gost31369Result21()
		{
			// Created here so callers can add messages without a null check; every other property
			// stays null until assigned.
			this.Messages = new Cells();
		}
	}

	/// <summary>
	/// Стандартное выходное отображение результатов
	/// </summary>
	public class Gost31369Param
	{
		/// <summary>
		/// Holds the value and delta already multiplied into the requested unit; see GetMultiplier.
		/// </summary>
		public DeltaValueRounded Result { get; set; }
		public string Unit { get; set; }
		/// <summary>
		/// Empty unless the ByUncert rounding was applied; then it holds the format string used for
		/// ValueString.
		/// </summary>
		public string Round { get; set; }

		/// <summary>
		/// Value and delta arrive in the base unit (kJ/mol, MJ/kg, MJ/m³ or kg/m³) and are scaled
		/// by the same factor, so their ratio is kept.
		/// </summary>
		public Gost31369Param(double value, double delta, string unit, Gost31369ParamsRounding round)
		{
			double _multiplier = GetMultiplier(unit);
			this.Unit = unit;
			this.Round = "";
			//количество значащих цифр: если округляем по данным, то 0, иначе 2 для доп. округления (округляем также дельту по неопределённости)
			int _sign = (round == Gost31369ParamsRounding.ByGost) ? 0 : 2;
			// With ByGost the significant-digit count is 0; any other option passes 2, which also
			// rounds the delta.
			this.Result = new DeltaValueRounded(value * _multiplier, delta * _multiplier, _sign);
			//выполняем доп. округление результата (согласно ГОСТ), дельта не округляется
			if (round == Gost31369ParamsRounding.ByUncert)
			{
				// Only ByUncert gets a fixed decimal count per unit; an unknown unit yields an
				// empty format string.
				this.Round = GetRound(unit);
				// Only the displayed string is replaced; Result.Value keeps the unrounded number.
				this.Result.ValueString = ReportHelper.ReportExt.Round(this.Result.Value, this.Round);
			}
		}

		/// <summary>
		/// Перевод результатов в другие единицы измерения
		/// </summary>
		/// <param name="unit">Текущие единицы измерения</param>
		private static double GetMultiplier(string unit)
		{
			// Matching is exact and case-sensitive, and both the Russian and the English label are
			// listed; any other spelling falls to the default factor 1 and is shown unconverted.
			switch (unit)
			{
				//ккал/моль
				case "ккал/моль":
				case "kcal/mol":
					// From kJ/mol: 890 kJ/mol × 0.23885 ≈ 212.6 kcal/mol.
					return 0.2388458966274959;

				//кВт·ч/моль
				case "кВт·ч/моль":
				case "kW·h/mol":
					// One kW·h is 3600 kJ, so 890 kJ/mol gives about 0.2472 kW·h/mol.
					return 0.00027777777778;

				//BTU/lbmol
				case "BTU/lbmol":
					return 429.9226139294927;

				//ккал/кг
				case "ккал/кг":
				case "kcal/kg":
					// From MJ/kg, hence 1000 times the kcal/mol factor: 50 MJ/kg ≈ 11942 kcal/kg.
					return 238.8458966274959;

				//кВт·ч/кг
				case "кВт·ч/кг":
				case "kW·h/kg":
					// 3.6 MJ per kW·h: 50 MJ/kg ≈ 13.89 kW·h/kg.
					return 0.277777777777778;

				//BTU/lb
				case "BTU/lb":
					return 429.9226139294927;

				//ккал/м³
				case "ккал/м³":
				case "kcal/m³":
					return 238.8458966274959;

				//кВт·ч/м³
				case "кВт·ч/м³":
				case "kW·h/m³":
					// 3.6 MJ per kW·h: 36 MJ/m³ gives 10 kW·h/m³.
					return 0.277777777777778;

				//BTU/ft³
				case "BTU/ft³":
					// From MJ/m³: 36 MJ/m³ ≈ 966.2 BTU/ft³.
					return 26.839224990539176;

				//lb/ft³
				case "lb/ft³":
					// Applied to a kg/m³ density: 0.7 kg/m³ ÷ 16.018 ≈ 0.0437.
					return 1 / 16.018463373997246;

				// Base units need no scaling.
				default:
					return 1; //'кДж/моль','МДж/кг','МДж/м³','кг/м³'
			}
		}

		/// <summary>
		/// Округление результата (согласно ГОСТ), дельта не округляется
		/// </summary>
		/// <param name="unit">Текущие единицы измерения</param>
		private static string GetRound(string unit)
		{
			// Keys must match the unit strings passed to the constructor; a missing key returns an
			// empty format.
			switch (unit)
			{
				case "-":
					return "F4";

				// Низшие и высшие молярные теплоты сгорания
				// Низшие и высшие массовые теплоты сгорания
				// Низшие и высшие объемные теплоты сгорания
				// Число Воббе по низшей и высшей объемной теплоте сгорания
				//"г/моль"
				case "г/моль":
					return "F4";

				//"lb/lbmol"
				case "lb/lbmol":
					return "F4";

				//"кДж/моль"
				case "кДж/моль":
				case "kJ/mol":
					return "F2";

				//"ккал/моль"
				case "ккал/моль":
				case "kcal/mol":
					return "F3";

				//"кВт·ч/моль"
				case "кВт·ч/моль":
				case "kW·h/mol":
					return "F6";

				//"BTU/lbmol"
				case "BTU/lbmol":
					return "F0";

				//"МДж/кг"
				case "МДж/кг":
				case "MJ/kg":
					return "F2";

				//"ккал/кг"
				case "ккал/кг":
				case "kcal/kg":
					return "F0";

				//"кВт·ч/кг"
				case "кВт·ч/кг":
				case "kW·h/kg":
					return "F3";

				//"BTU/lb"
				case "BTU/lb":
					return "F0";

				//"МДж/м³"
				case "МДж/м³":
				case "MJ/m³":
					return "F2";

				//"ккал/м³"
				case "ккал/м³":
				case "kcal/m³":
					return "F0";

				//"кВт·ч/м³"
				case "кВт·ч/м³":
				case "kW·h/m³":
					return "F3";

				//"BTU/ft³"
				case "BTU/ft³":
					return "F1";

				//"кг/м³"
				case "кг/м³":
				case "kg/m³":
					return "F4";

				//"lb/ft³"
				case "lb/ft³":
					return "F5";

				// Молярная доля компонента смеси
				// Массовая доля компонента смеси
				case "%":
					return "F4";

				default:
					return "";
			}
		}
	}
}
