using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Класс для хранения набора кистей. Типичный сценарий использования класса таков: разработчик нарисовал файл ресурсов, содержащий иконки,  и каждой иконке в соответствие поставил объект BrushGroup (указал кисти для обычного состояния, события MouseDown и MouseMouvOver).
	/// Далее при необходимости модификации этих кистей производится модификация объекта BrushGroup, а класс IconGroup вычисляет новые иконки на основе кистей объекта BrushGroup.
	/// </summary>
	public class BrushGroup
	{
		/// <summary>
		/// Кисть для обычного состояния иконки
		/// </summary>
		public Brush Icon { get; set; }


		/// <summary>
		/// Кисть для события MouseMove
		/// </summary>
		public Brush IconMouseOver { get; set; }


		/// <summary>
		/// Кисть для события MouseDown
		/// </summary>
		public Brush IconMouseDown { get; set; }

	}
}
