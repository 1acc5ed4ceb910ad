/*
 * Code-behind for a XAML user control whose constructor only loads the markup, adding no state or
 * behaviour.
 */
using System.Windows.Controls;
using Rennodex.Analytic31.UserControls.SpecialControls;

namespace Rennodex.Analytic31.UserControls.Controls.LeftControlControls
{
	/// <summary>
	/// Логика взаимодействия для SmallViewControl.xaml
	/// </summary>
	public partial class SmallViewControl : UserControl
	{
		public SmallViewControl()
		{
			InitializeComponent();
		}
	}
}
