/*
 * Code-behind for a user control that registers its selector element in shared storage and, while
 * a view is attached, lets Up and Down cycle the view's ViewType through all enum values, wrapping
 * at both ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Analytic31.UserControls.SpecialControls;

namespace Rennodex.Analytic31.UserControls.Controls.LeftControlControls
{
	/// <summary>
	/// Логика взаимодействия для ViewControl.xaml
	/// </summary>
	public partial class ViewControl : UserControl
	{
		#region Fields

		private IAnalytic31View _view;

		private readonly List<ViewType> _viewTypeValues;

		#endregion //Fields

		[System.ComponentModel.Localizable(false)]
		public ViewControl()
		{
			InitializeComponent();

			// Enum values are kept in declaration order so key presses can step by index.
			_viewTypeValues = ((ViewType[])(System.Enum.GetValues(typeof(ViewType)))).Cast<ViewType>().ToList();
			eSelector.RegisterIn(Storage.UniversalStorage, Prefixs.Extension + "_Selector");
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (_view != null)
			{
				//Прокрутка по видам окна по кнопкам вверх, вниз
				if (e.Key == Key.Up || e.Key == Key.Down)
				{
					e.Handled = true;

					int newIndex = _viewTypeValues.IndexOf(_view.ViewType);

					// Adding Count minus one steps back without going negative: with 4 values,
					// index 0 becomes 3 after the modulo.
					newIndex += (e.Key == Key.Down) ? 1 : _viewTypeValues.Count - 1;

					newIndex %= _viewTypeValues.Count;

					_view.ViewType = _viewTypeValues[newIndex];
				}
			}
			base.OnPreviewKeyDown(e);
		}
	}
}
