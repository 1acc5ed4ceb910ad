/*
 * Holds the state shared between the window and the selector controls and raises PropertyChanged
 * for each change, so bindings see every update. The constructor stores the number of selector
 * slots and then builds one ProjectInfo per slot, so that count must be set before Init runs.
 * CountVisible follows CountSelect only while it is still zero, and later it changes on its own.
 * Each ProjectInfo holds the path and the chromatogram paths chosen for one slot, and reports its
 * own changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace CommonEngineEx.Classes
{
	public class Model : INotifyPropertyChanged
	{
		private string[] _ids;
		private string[] _titles;
		private int _countSelect;
		private int _countVisible;
		private int _selectedTabIndex;
		private bool _isMessageVisible;
		private string _comments;

		public Model(int countSelect)
		{
			// This must come before Init, because Init sizes Projects from CountSelect. For
			// example, Model(3) sets CountSelect and CountVisible to 3 and then builds three
			// ProjectInfo entries.
			CountSelect = countSelect;
			Init();
		}

		public void Init()
		{
			// The list is replaced, not cleared, so any earlier ProjectInfo entries and their
			// selections are dropped. The notification is raised by hand because the private
			// auto-setter raises none.
			Projects = new List<ProjectInfo>(CountSelect);
			for (int i = 0; i < CountSelect; i++)
			{
				Projects.Add(new ProjectInfo());
			}
			OnPropertyChanged("Projects");
		}

		public string[] Ids
		{
			get { return _ids; }
			set
			{
				_ids = value;
				// The notification name matches the property name Ids.
				OnPropertyChanged("Ids");
			}
		}

		public string[] IdEx { get; set; }

		public string[] Titles
		{
			get { return _titles; }
			set
			{
				_titles = value;
				OnPropertyChanged("Titles");
			}
		}

		public int CountSelect
		{
			get { return _countSelect; }
			private set
			{
				_countSelect = value;
				// Only a zero CountVisible is overwritten, so a CountVisible set earlier stays as
				// it is.
				if (_countVisible == 0)
				{
					CountVisible = value;
				}
				OnPropertyChanged("CountSelect");
			}
		}

		public int CountVisible
		{
			get { return _countVisible; }
			set
			{
				_countVisible = value;
				OnPropertyChanged("CountVisible");
			}
		}

		public List<ProjectInfo> Projects { get; private set; }

		public int SelectedTabIndex
		{
			get { return _selectedTabIndex; }
			set
			{
				_selectedTabIndex = value;
				OnPropertyChanged("SelectedTabIndex");
			}
		}

		public bool IsMessageVisible
		{
			get { return _isMessageVisible; }
			set
			{
				_isMessageVisible = value;
				OnPropertyChanged("IsMessageVisible");
			}
		}

		public string Comments
		{
			get { return _comments; }
			set
			{
				_comments = value;
				OnPropertyChanged("Comments");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local first, so the null check and the call both see the
			// same delegate.
			var eh = PropertyChanged;
			if (eh != null)
				eh(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class ProjectInfo : INotifyPropertyChanged
	{
		private string _path;
		/// <summary>
		/// This constant is the notification name raised by the Chromatograms setter.
		/// </summary>
		public const string ChromatogramsStr = "Chromatograms";
		private List<string> _chromatograms = new List<string>();

		public string Path
		{
			get { return _path; }
			set
			{
				_path = value;
				OnPropertyChanged("Path");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			var eh = PropertyChanged;
			if (eh != null)
				eh(this, new PropertyChangedEventArgs(propertyName));
		}
		public List<string> Chromatograms
		{
			get { return _chromatograms; }
			set
			{
				// Null becomes an empty list, so readers of Chromatograms never get null.
				_chromatograms = value ?? new List<string>();
				OnPropertyChanged(ChromatogramsStr);
			}
		}
	}
}
