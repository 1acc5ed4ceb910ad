/*
 * User control that wraps a chromatogram selector and keeps the shared settings in step with what
 * the user picks. Its constructor sets selection limits and hides layout parts by project type,
 * then listens for changes to the selector's Chromatograms property. On each change it recomputes
 * the path list and the IsGradDifferent flag, copies them into Common.Settings.ChromatogramInfo,
 * raises property notifications and finally fires ChromatogramIsChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Rennodex.CommonEngine.Classes;
using Rennodex.Converter.Common.CommonControls;
using Rennodex.Converter.CommonTypes;

namespace Rennodex.CommonEngine.UserControls
{
	public partial class ChromsSelector : INotifyPropertyChanged
	{
		public event Action ChromatogramIsChanged;

		public ChromsSelector()
		{
			InitializeComponent();

			// These two project types allow extended selection, capped at two chromatograms.
			if (Common.TypeOfProject == TypeOfProject.DHA || Common.TypeOfProject == TypeOfProject.Gasoline)
			{
				chromSelector.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Extended;
				chromSelector.MaxSelectedCount = 2;
			}

			if (Common.IsDistilationLikeProject || Common.TypeOfProject == TypeOfProject.LiquidGas2)
			{
				// A zero-height or zero-width grid length collapses the row or column. The
				// zero-chromatogram row is hidden only for distillation-like projects, while the
				// description row and grad column are hidden for both cases.
				System.Windows.GridLength height = new System.Windows.GridLength(0);
				if (Common.IsDistilationLikeProject)
				{
					grdRowZeroChromEx.Height = height;
				}
				grdRowDescription.Height = height;
				grdColumnGrad.Width = height;
			}

			// Сообщаем о любом изменении коллекции.
			var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ChromatogramsSelector.ChromatogramsProperty, typeof(ChromatogramsSelector));
			descriptor.AddValueChanged(chromSelector, ChromatogramsChanged);
		}

		private void ChromatogramsChanged(object sender, EventArgs e)
		{
			// While background work is running, changes are ignored, so settings are not
			// overwritten and no notification is raised.
			if (LGCommands.IsBackground)
			{
				return;
			}

			// Must run before TransferTo, which copies the IsGradDifferent value computed here
			// into the settings.
			GradChroms = CheckAndReturnGrad();

			// Передаем значения.
			TransferTo(Common.Settings.ChromatogramInfo);

			Notify();

			if (ChromatogramIsChanged != null)
			{
				ChromatogramIsChanged();
			}
		}

		/// <summary>
		/// A null selection counts as empty, giving an empty path list and IsGradDifferent false.
		/// The first chromatogram is the reference. For LiquidGas2, when the reference has plugin
		/// id "Analytic25", any chromatogram whose Common.CalGroup differs from the reference's
		/// sets the flag.
		/// </summary>
		private IEnumerable<ChromatogramBase> CheckAndReturnGrad()
		{
			List<string> chromatogramsTemp = new List<string>();
			ChromatogramBase tempChrom = null;
			IsGradDifferent = false;

			foreach (var chromatogram in chromSelector.Chromatograms ?? Enumerable.Empty<ChromatogramBase>())
			{
				chromatogramsTemp.Add(chromatogram.Path);

				if (Common.IsNull(tempChrom))
				{
					tempChrom = chromatogram;
				}

				if (Common.TypeOfProject == TypeOfProject.LiquidGas2 &&
					tempChrom.PluginId == "Analytic25" && Common.CalGroup(tempChrom) != Common.CalGroup(chromatogram))
				{
					IsGradDifferent = true;
				}
			}

			Chromatograms = chromatogramsTemp;

			return null;
		}

		private void Notify()
		{
			OnPropertyChanged("GradChroms");
			OnPropertyChanged("IsGradDifferent");
		}

		//Хроматограммы.
		public IEnumerable<string> Chromatograms
		{
			get;
			private set;
		}

		public IEnumerable<ChromatogramBase> GradChroms
		{
			get;
			private set;
		}

		public bool IsGradDifferent
		{
			get; 
			private set;
		}

		//Путь к проекту.
		public string ProjectPath
		{
			get { return chromSelector.ProjectPath; }
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Проверить аргументы или открытые методы", Justification = "Для внутреннего использования проверки не требуются.")]
		[Localizable(false)]
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		//Выделить необходимую хроматограмму.
		public void Select(Analytic20ChromatogramInfo chromatogramInfo)
		{
			Common.Select(chromSelector, chromatogramInfo, false);
		}

		private void TransferTo(Analytic20ChromatogramInfo chromatogramInfo)
		{
			// With nothing selected an empty list is passed rather than null.
			List<string> files = Common.IsNull(chromSelector.Chromatograms) ? new List<string>() : chromSelector.Chromatograms.Select(chromatogram => chromatogram.Path).ToList();
			chromatogramInfo.SetInfo(chromSelector.ProjectPath, files, null);

			Common.Settings.IsGradDifferent = IsGradDifferent;
		}
	}
}
