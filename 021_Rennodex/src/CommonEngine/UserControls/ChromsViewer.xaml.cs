/*
 * Data grid of chromatograms, registered with the shared sort controller.
 */
using System.Windows.Controls;

namespace Rennodex.CommonEngine.UserControls
{
	public partial class ChromsViewer
	{
		public ChromsViewer()
		{
			InitializeComponent();
			Classes.Common.Settings.SortController.AddToSortCotrol(dataGrid);
		}
	}
}
