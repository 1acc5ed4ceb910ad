using Rennodex.Analytic31.Combine;
using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.Chromatogram.Model;
using Rennodex.Reference;
using System.Collections.Generic;

namespace Rennodex.Analytic31.Gost31369_2021
{
    /// <summary>
    /// Параметры расчёта по ГОСТ 31369-2021
    /// </summary>
	public class Gost31369Settings
	{
		/// <summary>
		/// Единица измерения концентрации
		/// </summary>
		public string ConcType { get; set; }
		/// <summary>
		/// Код единицы измерения концентрации
		/// </summary>
		public ConcUnit ConcUnit { get; set; }
		/// <summary>
		/// Абсолютное давление газа, Па
		/// </summary>
		public double Pressure { get; set; }
		/// <summary>
		/// Температура сгорания газа, &#x00ba;С
		/// </summary>
		public double CombustionTemperature { get; set; }
		/// <summary>
		/// Температура измерения объема V<sub>i</sub> газа м<sup>3</sup>, приведенного к стандартным условиям:
		/// температура 20 &#x00ba;C (293,15 K) или 15 &#x00ba;C (288,15 K) или 0 &#x00ba;C (273,15 K)
		/// </summary>
		public double MeasurementTemperature { get; set; }
		/// <summary>
		/// Энтальпия газа
		/// </summary>
		public DeltaValue Enthalpy { get; set; }
		/// <summary>
		/// Доверительная вероятность
		/// </summary>
		public double ConfidenceFactor { get; set; }
		/// <summary>
		/// Справочные данные
		/// </summary>
		public ReferencePackage Reference { get; set; }
		/// <summary>
		/// Признак внешнего вызова расчёта
		/// </summary>
		public string ExtCalc { get; set; }
		/// <summary>
		/// Модифицированные молярные массы элементов из таблицы Менделеева (для учёта существования изотопов или ионов)
		/// </summary>
		public IEnumerable<KeyValuePair<string, DeltaValue>> AtomMolarMass { get; set; }
		/// <summary>
		/// Расчет неопределённости с размерностью абсолютной величины или в процентном выражении
		/// </summary>
		public bool IsUncertAbs { get; set; }
		/// <summary>
		/// Вариант округления результатов расчетов
		/// </summary>
		public Gost31369ParamsRounding Round { get; set; }
		/// <summary>
		/// Использование единичной матрицы коэффициентов корреляции
		/// </summary>
		public bool IsSingleCorrelationMatrix { get; set; }
		/// <summary>
		/// Матрица коэффициентов корреляции у<sub>i</sub> и у<sub>j</sub> относительных концентраций 
		/// i-го и j-го компонентов без нормирования или матрица корреляции нормированных 
		/// относительных концентраций 
		/// </summary>
		public double[,] Rmm { get; set; }
		/// <summary>
		/// Матрица коэффициентов корреляции xi и xj относительных концентраций 
		/// i-го и j-го компонентов без нормирования или матрица корреляции нормированных 
		/// относительных концентраций 
		/// </summary>
		public double[,] Rxx { get; set; }
		/// <summary>
		/// Универсальная газовая постоянная (в системе СИ)
		/// </summary>
		public DeltaValue R { get; set; }
		/// <summary>
		/// Средняя молярная масса сухого воздуха
		/// </summary>
		public DeltaValue Mair { get; set; }
		/// <summary>
		/// Фактор сжимаемости воздуха при стандартных условиях
		/// </summary>
		public DeltaValue Zair { get; set; }
		/// <summary>
		/// Опция расчета по основному компоненту (в расчет вводится неопределенность f_main, равная доверительной 
		/// границе абсолютной погрешности основного компонента c раст. фактором sqrt(3)
		/// </summary>
		public string MainComponent { get; set; }
	}
}
