using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Rennodex.Analytic31.CommonClasses
{
	public class IconGroup
	{
		/// <summary>
		/// Вычислить иконки на основе кистей определённых в объекте BrushGroup
		/// </summary>
		/// <param name="brushGroup"></param>
		public IconGroup(BrushGroup brushGroup)
		{
			// Each state is built independently; changes to the BrushGroup after construction are
			// not reflected.
			Icon = CreateRectangle(brushGroup.Icon);
			IconMouseOver = CreateRectangle(brushGroup.IconMouseOver);
			IconMouseDown = CreateRectangle(brushGroup.IconMouseDown);
		}

		/// <summary>
		/// Иконка для обычного состояния
		/// </summary>
		public Rectangle Icon { get; set; }

		/// <summary>
		/// Иконка для события MouseMove
		/// </summary>
		public Rectangle IconMouseOver { get; set; }

		/// <summary>
		/// Иконка для события MouseDown
		/// </summary>
		public Rectangle IconMouseDown { get; set; }

		/// <summary>
		/// A null brush yields a null icon, so callers must handle a missing state icon.
		/// </summary>
		private Rectangle CreateRectangle(Brush brush)
		{
			return object.ReferenceEquals(brush, null) ?
				null :
				new Rectangle()
				{
					Fill = brush,
				};
		}
	}
}
