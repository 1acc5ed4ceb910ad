using System.Collections.ObjectModel;

namespace Rennodex.Analytic31.Combine.Calculations
{
	/// <summary>
	/// Класс данных об одном назначении сходимости.
	/// </summary>
	public class ConvergenceDocument
	{
		/// <summary>
		/// Наименование документа.
		/// </summary>
		public string Document { get; set; }

		/// <summary>
		/// Округление цифр.
		/// </summary>
		public string Round { get; set; }

		/// <summary>
		/// Тип диапазона.
		/// </summary>
		public string ConvergenceRangeType { get; set; }

		/// <summary>
		/// Выводить компонент в результат, если его концентрация выходит за какой-либо диапазон.
		/// </summary>
		public ConvergenceConcOutOfRange ShowConcOutOfRange { get; set; }

		/// <summary>
		/// Диапазоны.
		/// </summary>
		public ObservableCollection<ConvergenceRange> ConvergenceRanges { get; set; }

		/// <summary>
		/// Header text for the control parameter column of the convergence table.
		/// </summary>
		public string ControlParameterHeader { get; set; }

		/// <summary>
		/// Header text for the norm column of the convergence table.
		/// </summary>
		public string NormHeader { get; set; }

		#region Constructors
		/// <summary>
		/// Конструктор данных о сходимости.
		/// </summary>
		public ConvergenceDocument()
		{ }
		#endregion
	}

	/// <summary>
	/// Класс данных о сходимости в диапазоне.
	/// </summary>
	public class ConvergenceRange
	{
		/// <summary>
		/// Является ли нижняя граница диапазона включительной.
		/// </summary>
		public bool IsMinInclude { get; set; }

		/// <summary>
		/// Является ли верхняя граница диапазона включительной.
		/// </summary>
		public bool IsMaxInclude { get; set; }

		/// <summary>
		/// Нижняя граница.
		/// </summary>
		public double Min { get; set; }

		/// <summary>
		/// Верхняя граница.
		/// </summary>
		public double Max { get; set; }

		/// <summary>
		/// Первый коэффициент (для линейной функции).
		/// </summary>
		public double A { get; set; }

		/// <summary>
		/// Второй коэффициент (для параболической функции).
		/// </summary>
		public double B { get; set; }

		/// <summary>
		/// Третий коэффициент (для параболической функции).
		/// </summary>
		public double D { get; set; }

		/// <summary>
		/// Компонент.
		/// </summary>
		public string Component { get; set; }

		/// <summary>
		/// Округление.
		/// </summary>
		public string Round { get; set; }

		/// <summary>
		/// Функция, по которой расчитывается сходимость для диапазона.
		/// </summary>
		public ConvergenceFunction Function { get; set; }

		/// <summary>
		/// Конструктор класса <see cref="ConvergenceRange"/>.
		/// </summary>
		public ConvergenceRange()
		{
			// A new range defaults to the linear function, so only A applies until Function is
			// changed; B and D are read only for the parabolic case.
			Function = ConvergenceFunction.Linear;
			// Only the lower bound is inclusive by default, so adjacent ranges sharing a boundary
			// value do not both claim it: 5 falls in [5, 10) and not in [0, 5). IsMaxInclude stays
			// false unless set.
			IsMinInclude = true;
		}
	}
}
