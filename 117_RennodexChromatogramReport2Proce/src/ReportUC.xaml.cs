/*
 * Hosts the report settings editor: a list of settings sections, each holding parameters, plus a
 * Windows Forms browser placed inside GraphHost. The main menu button and right clicks on either
 * list build a fresh context menu that saves, loads or resets the sections, adds or deletes
 * sections, and renames the selected parameter. Each parameter's action button dispatches on its
 * ActionId to a picker, dialog or menu, which writes the chosen value back into
 * SelectedParameter.Value. Load, reset and components-table insertion report the new list through
 * SectionsChanged, and edits to the chromatogram's input extras go out through DataChanged.
 * Property setters raise PropertyChanged for the XAML bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Analytic31.CommonClasses.UI;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Chromatogram.Report2.Process.UI.Properties;
using Rennodex.Chromatogram.Report2.Sections;
using Rennodex.Chromatogram.SmartReport.Process.UI.Helpers;
using Rennodex.ReportHelper;
using Rennodex.ReportHelper.UserControls;
using Window = System.Windows.Window;
using WrapPanel = System.Windows.Controls.WrapPanel;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using TextBox = System.Windows.Controls.TextBox;

namespace Rennodex.Chromatogram.Report2.Process.UI
{
	public partial class ReportUC : INotifyPropertyChanged
	{
		#region private properties

		/// <summary>
		/// Holds the settings object. Reset rewrites its SectionsString, and the password editor
		/// writes the plain password into its LimsPassword.
		/// </summary>
		private ReportSettings _settings;
		private ObservableCollection<SettingsSection> _sections;
		private SettingsSection _selectedSettingsSection;
		private Parameter _selectedParameter;
		private System.Windows.Forms.WebBrowser _browser;
		private string _settingsResetMessage;
		/// <summary>
		/// Set last in the constructor. The extras editor reads chromatogram extras and project
		/// settings from it, and it is the argument passed to DataChanged.
		/// </summary>
		private readonly PluginData _data;

		#endregion

		#region public properties

		/// <summary>
		/// Raised with the current collection after load, reset and components-table insertion.
		/// Special-section insertion and deletion change the collection in place without raising
		/// it.
		/// </summary>
		public event Action<ObservableCollection<SettingsSection>> SectionsChanged;
		/// <summary>
		/// Raised after an input extra is renamed or removed, so the owner can act on the changed
		/// package.
		/// </summary>
		public event Action<PluginData> DataChanged;
		

		public ReportSettings Settings
		{
			get { return _settings; }
			set
			{
				_settings = value;
				OnPropertyChanged("Settings");
			}
		}

		public ObservableCollection<SettingsSection> Sections
		{
			get { return _sections; }
			set
			{
				_sections = value;
				OnPropertyChanged("Sections");
			}
		}

		public SettingsSection SelectedSettingsSection
		{
			get { return _selectedSettingsSection; }
			set
			{
				_selectedSettingsSection = value;
				OnPropertyChanged("SelectedSettingsSection");
			}
		}

		public Parameter SelectedParameter
		{
			get { return _selectedParameter; }
			set
			{
				_selectedParameter = value;
				OnPropertyChanged("SelectedParameter");
			}
		}

		/// <summary>
		/// Besides storing the control, the setter makes it the child of GraphHost, so assigning
		/// another browser replaces the hosted one.
		/// </summary>
		public System.Windows.Forms.WebBrowser Browser
		{
			get { return _browser; }
			set
			{
				_browser = value;
				GraphHost.Child = _browser;
				OnPropertyChanged("Browser");
			}
		}

		public string SettingsResetMessage
		{
			get { return _settingsResetMessage; }
			set
			{
				_settingsResetMessage = value;
				OnPropertyChanged("SettingsResetMessage");
			}
		}

		#endregion

		/// <summary>
		/// InitializeComponent must run first because the Browser setter writes to GraphHost, which
		/// exists only after the XAML is loaded. The first section is preselected. With a null or
		/// empty collection, SelectedSettingsSection stays null.
		/// </summary>
		public ReportUC(PluginData data, ReportSettings settings, ObservableCollection<SettingsSection> sections, System.Windows.Forms.WebBrowser browser, string settingsResetMessage)
		{
			InitializeComponent();
			Settings = settings;
			Sections = sections;
			Browser = browser;
			SettingsResetMessage = settingsResetMessage;
			SelectedSettingsSection = Sections?.FirstOrDefault();
			_data = data;
		}


		#region Events handlers

		/// <summary>
		/// The main menu button, a right click on the sections list and a right click on the
		/// parameters list all open the same freshly built menu.
		/// </summary>
		private void MainMenuClick(object sender, RoutedEventArgs e)
		{
			OpenMainMenu();
		}


		private void SectionsContexMenuOpen(object sender, MouseButtonEventArgs e)
		{
			OpenMainMenu();
		}


		private void ParametersMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			OpenMainMenu();
		}


		/// <summary>
		/// Builds a new menu on every call, so enabled states and the components-table count
		/// reflect the selection at that moment. Sections is counted without a null check, so it
		/// must be set before this runs.
		/// </summary>
		private void OpenMainMenu()
		{
			var menu = new ContextMenu();

			// Save Settings
			var saveMenu = new MenuItem
			{
				Header = Properties.Resources.MenuSaveSettings,
				Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("SaveIcon") as Brush, Width = 16, Height = 16 }
			};
			saveMenu.Click += (o, args) =>
			{
				// Both dialogs start in the report settings directory. The dialog's FileName is
				// already a full path, so Path.Combine returns it unchanged and a file chosen
				// elsewhere keeps its location.
				var dir = Report.ReportSettingsDir;
				var dialog = new SaveFileDialog { InitialDirectory = dir, Filter = "XML files|*.xml" };
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// Writes the in-memory Sections collection, not Settings.SectionsString.
					ReportSettings.SaveReportSettingsToFile(Path.Combine(dir, dialog.FileName), Sections);
				}
			};
			menu.Items.Add(saveMenu);

			// Load Settings
			var loadMenu = new MenuItem
			{
				Header = Properties.Resources.MenuLoadSettings,
				Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("OpenIcon") as Brush, Width = 16, Height = 16 }
			};
			loadMenu.Click += (o, args) =>
			{
				var dir = Report.ReportSettingsDir;
				var dialog = new OpenFileDialog { InitialDirectory = dir, Filter = "XML files|*.xml" };
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					try
					{
						// RestoreEnums runs on the deserialized collection before it replaces
						// Sections. Any read or parse failure shows its message and leaves the
						// current sections untouched.
						var sections = Serializer.DeserializeFromXml<ObservableCollection<SettingsSection>>(Path.Combine(dir, dialog.FileName));
						ReportSettings.RestoreEnums(sections);

						Sections = sections;
						SelectedSettingsSection = sections.FirstOrDefault();
						SectionsChanged?.Invoke(Sections);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			};

			menu.Items.Add(loadMenu);

			// Reset Settings
			var resetMenu = new MenuItem { Header = Properties.Resources.MenuReset };
			resetMenu.Click += (o, args) =>
			{
				// Reset rebuilds the default sections and also stores them as a Base64
				// serialization in Settings.SectionsString. Loading from a file does not touch
				// SectionsString.
				Sections = ReportSettings.InitSections();
				Settings.SectionsString = Serializer.SerializeToBase64String(Sections);
				SelectedSettingsSection = Sections?.FirstOrDefault();
				SectionsChanged?.Invoke(Sections);
			};
			menu.Items.Add(resetMenu);
			menu.Items.Add(new Separator());

			// Add
			var addMenu = new MenuItem
			{
				Header = Properties.Resources.MenuAdd,
				Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("16PlusIcon") as Brush, Width = 16, Height = 16 }
			};

			// Add Components Table
			var peaksResultCount = Sections.Count(s => s.Id == "PeaksResult");
			// peaksResultCount is taken when the menu opens and counts the existing components
			// tables. The new table's name ends with that count; for example, with one table
			// present, it gets the resource name plus " (1)".
			var addComponentsTable = new MenuItem
			{
				Header = Properties.Resources.MenuAddComponents,
				Icon = new Rectangle { Fill = TryFindResource("IconMenu") as Brush, Width = 16, Height = 16 }
			};
			addComponentsTable.Click += (sender, args) =>
			{
				var section = PeaksResult.Default();
				section.Name = $"{Report2.Properties.Resources.PeaksResult} ({peaksResultCount})";

				// With no selection the table goes to the end. Otherwise it is inserted at the
				// selected section's index, which places it just before that section.
				if (SelectedSettingsSection == null)
					Sections.Add(section);
				else
				{
					var index = Sections.IndexOf(SelectedSettingsSection);
					Sections.Insert(index, section);
				}

				SectionsChanged?.Invoke(Sections);
			};

			addMenu.Items.Add(addComponentsTable);
			addMenu.Items.Add(new Separator());

			// Add Special Sections
			foreach (var sectionId in ReportSettings.SpecialSectionIds())
			{
				// The title is the resource keyed by the id with "Special" removed. The icon is
				// the resource keyed by the id plus "Icon", converted to a brush.
				var title = Report2.Properties.Resources.ResourceManager.GetString(sectionId.Replace("Special", ""));
				var iconRes = Report2.Properties.Resources.ResourceManager.GetString(sectionId + "Icon");
				var addSection = new MenuItem
				{
					Header = title,
					Tag = sectionId,
					Icon = new Rectangle { Fill = GuiUtils.ConvertToBrush(iconRes), Width = 16, Height = 16 }
				};
				addSection.Click += (sender, args) =>
				{
					// The id is read back from the clicked item's Tag, so each item keeps its own
					// id. An id that yields no section adds nothing.
					var id = (sender as MenuItem)?.Tag?.ToString() ?? "";
					var section = ReportSettings.GetSection(id);
					if (section == null) return;

					if (SelectedSettingsSection == null)
						Sections.Add(section);
					else
					{
						var index = Sections.IndexOf(SelectedSettingsSection);
						// Unlike the components table, when the selected section is first (index
						// 0) or absent (-1), the new section goes before the last one. For
						// example, with five sections and the first selected, it is inserted at
						// index 4.
						if (index <= 0) index = Sections.Count - 1;
						Sections.Insert(index, section);
					}
				};

				addMenu.Items.Add(addSection);
			}

			menu.Items.Add(addMenu);


			// Delete
			var hasValue = SelectedSettingsSection != null && (SelectedSettingsSection.Id == "PeaksResult" && peaksResultCount > 1 || SelectedSettingsSection.Id.Contains("Special"));
			var deleteSectionMenu = new MenuItem
			{
				Header = Properties.Resources.MenuDelete,
				IsEnabled = hasValue,
				Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("16MinusIcon") as Brush, Width = 16, Height = 16 }
			};

			deleteSectionMenu.Click += (sender, args) =>
			{
				// After removal, the first remaining section becomes selected, or null if none
				// remain.
				if (SelectedSettingsSection == null) return;
				Sections.Remove(SelectedSettingsSection);
				SelectedSettingsSection = Sections.FirstOrDefault();
			};

			menu.Items.Add(deleteSectionMenu);
			menu.Items.Add(new Separator());

			// Rename Parameter
			var enabled = SelectedSettingsSection != null && SelectedParameter != null;
			var renameMenu = new MenuItem
			{
				Header = Properties.Resources.MenuRenameParameter,
				IsEnabled = enabled,
				Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("PencilIcon") as Brush, Width = 16, Height = 16 }
			};

			renameMenu.Click += (o, args) =>
			{
				var window = new Window
				{
					SizeToContent = SizeToContent.WidthAndHeight,
					WindowStyle = WindowStyle.ToolWindow,
					WindowStartupLocation = WindowStartupLocation.CenterScreen,
					Title = Properties.Resources.MenuRenameParameter
				};

				// The editor starts with the localized text when the parameter name is a resource
				// key, otherwise with the raw name. The edited text replaces Name directly.
				var text = Report2.Properties.Resources.ResourceManager.GetString(SelectedParameter.Name) ?? SelectedParameter.Name;
				var control = new SimpleTextEditor(text);
				window.Content = control;

				control.Result += name =>
				{
					SelectedParameter.Name = name;
					window.Close();
				};

				// ShowDialog blocks until the Result handler closes the window. Closing the window
				// without a result leaves the name as it was.
				window.ShowDialog();
			};

			menu.Items.Add(new Separator());
			menu.Items.Add(renameMenu);
			menu.IsOpen = true;
		}

		/// <summary>
		/// Returns true only for a Parameter whose IsLock is set. Any other item, including null,
		/// counts as unlocked. The sender is ignored.
		/// </summary>
		public bool CheckLock(object sender, object item)
		{
			var param = (item as Parameter);
			return (param != null && param.IsLock);
		}

		/// <summary>
		/// Typing updates the selected section's name directly. An emptied box stores GetResValue
		/// of the section's current Name instead of an empty string.
		/// </summary>
		private void SectionNameTextChanged(object sender, TextChangedEventArgs e)
		{
			var textBox = (sender as TextBox);

			if (textBox == null || SelectedSettingsSection == null)
				return;

			var text = textBox.Text;

			if (string.IsNullOrEmpty(text))
				text = ReportHelper.ReportHelper.GetResValue(SelectedSettingsSection.Name);

			SelectedSettingsSection.Name = text;
		}

		/// <summary>
		/// Any section can be dragged except the one with id ReportEngine. For that section, or a
		/// non-section item, CanDo is left unchanged.
		/// </summary>
		private void AllowDragSection(object sender, DragDropListEventArgs e)
		{
			var selectedSection = e.DragItem as SettingsSection;
			if (selectedSection == null || selectedSection.Id == "ReportEngine") return;

			e.CanDo = true;
		}


		/// <summary>
		/// Drops at position 0 are refused and marked handled, so nothing can be placed above the
		/// first section. Any other position accepts only a SettingsSection.
		/// </summary>
		private void AllowDropSection(object sender, DragDropListEventArgs e)
		{
			if (e.InsertPosition < 1)
			{
				e.CanDo = false;
				e.Handled = true;
				return;
			}

			e.CanDo = e.DragItem is SettingsSection;
		}


		/// <summary>
		/// Only parameters with IsMovable set can be dragged. CanDo is otherwise left unchanged.
		/// </summary>
		private void AllowDragParameter(object sender, DragDropListEventArgs e)
		{
			var selectedParameter = e.DragItem as Parameter;
			if (selectedParameter == null || !selectedParameter.IsMovable) return;

			e.CanDo = true;
		}


		/// <summary>
		/// Immovable parameters are counted, and drops before that count are refused. For example,
		/// with two immovable parameters, positions 0 and 1 are rejected and position 2 onward is
		/// accepted.
		/// </summary>
		private void AllowDropParameter(object sender, DragDropListEventArgs e)
		{
			if (SelectedSettingsSection == null) return;

			var count = SelectedSettingsSection.Parameters.Count(p => !p.IsMovable);
			if (e.InsertPosition < count)
			{
				e.CanDo = false;
				e.Handled = true;
				return;
			}

			e.CanDo = e.DragItem is Parameter;
		}

		#endregion

		#region Action buttons

		/// <summary>
		/// Dispatches on the selected parameter's Action. The two multiselect kinds differ only in
		/// separator: a space for short lists and a newline for long ones. Actions not listed do
		/// nothing.
		/// </summary>
		private void ParameterActionButtonClick(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			var parameter = SelectedParameter;
			if (button == null || parameter == null) return;

			switch (parameter.Action)
			{
				case ActionId.Menu:
					SelectMenu();
					break;
				case ActionId.Multiselect:
					// The menu is attached to the button before opening. A null result means the
					// parameter has no Values, and nothing opens.
					button.ContextMenu = GetMultiSelectMenu(' ');
					if (button.ContextMenu == null) return;
					button.ContextMenu.IsOpen = true;
					break;
				case ActionId.LongMultiselect:
					button.ContextMenu = GetMultiSelectMenu('\n');
					if (button.ContextMenu == null) return;
					button.ContextMenu.IsOpen = true;
					break;
				case ActionId.Dir:
					SelectDir();
					break;
				case ActionId.File:
					SelectAndEditFile();
					break;
				case ActionId.Date:
					SelectDate();
					break;
				case ActionId.LongText:
					EditLongText();
					break;
				case ActionId.RoundAndTotals:
					RoundAndTotalsMenu();
					break;
				case ActionId.Advanced:
					AdvancedEditor();
					break;
			}
		}


		/// <summary>
		/// Each Values entry has the form "name|resourceKey". The name is both the header and the
		/// value set on click, while the resource text after the bar only appears as gesture text.
		/// An entry with no bar gets empty gesture text.
		/// </summary>
		private void SelectMenu()
		{
			if (SelectedParameter == null || SelectedParameter.Values == null) return;

			var menu = new ContextMenu();

			foreach (var value in SelectedParameter.Values)
			{
				var split = value.Split('|');
				var rName = split[0];
				var rValue = split.Length > 1 ? Report2.Properties.Resources.ResourceManager.GetString(split[1]) : "";

				var menuItem = new MenuItem
				{
					Header = rName,
					InputGestureText = rValue
				};

				menuItem.Click += (sender, args) =>
				{
					var item = (MenuItem) sender;
					SelectedParameter.Value = (string) item.Header;
				};

				menu.Items.Add(menuItem);
			}

			menu.IsOpen = true;
		}


		/// <summary>
		/// Treats Value as a sep-joined list of checked names. The newline (long) kind gets a
		/// leading item that replaces the whole value with the resource's show-all text.
		/// </summary>
		private ContextMenu GetMultiSelectMenu(char sep)
		{
			var menu = new ContextMenu();

			if (SelectedParameter?.Values == null)
				return null;

			if (sep == '\n')
			{
				var menuItem = new MenuItem { Header = Report2.Properties.Resources.CommonReportShowAll };
				menuItem.Click += (sender, args) => SelectedParameter.Value = Report2.Properties.Resources.CommonReportShowAll;
				menu.Items.Add(menuItem);
				menu.Items.Add(new Separator());
			}

			foreach (var value in SelectedParameter.Values)
			{
				var split = value.Split('|');
				var rName = split[0];
				var rValue = split.Length > 1 ? Report2.Properties.Resources.ResourceManager.GetString(split[1]) : "";
				// The checked state is a substring test on the whole value string, not a
				// comparison against its split parts.
				var isChecked = ((string)SelectedParameter.Value).Contains(rName);

				var menuItem = new MenuItem
				{
					Header = rName,
					InputGestureText = rValue,
					IsCheckable = true,
					IsChecked = isChecked
				};

				menuItem.Click += (sender, args) =>
				{
					var item = (MenuItem)sender;
					// A toggle splits the value on sep, adds the clicked name or removes its first
					// occurrence, and rejoins. The show-all text is then stripped and edge
					// separators trimmed. For example, with sep space and an empty value, checking
					// C gives the parts "" and "C", joined as " C" and trimmed to "C".
					var checks = ((string) SelectedParameter.Value).Split(new[] { sep }).ToList();
					var itemValue = (string)item.Header;

					if (item.IsChecked)
						checks.Add(itemValue);
					else
						checks.Remove(itemValue);

					SelectedParameter.Value = string.Join(sep.ToString(), checks).Replace(Report2.Properties.Resources.CommonReportShowAll, "").Trim(new char[]{sep});
				};

				menu.Items.Add(menuItem);
			}

			return menu;
		}


		private void SelectDir()
		{
			// Acts only when Value is currently a string. A cancelled dialog or an empty selection
			// keeps the old value.
			if (SelectedParameter == null || SelectedParameter.Value.GetType().Name != "String")
				return;

			var dialog = new FolderBrowserDialog { RootFolder = Environment.SpecialFolder.MyComputer };
			if (dialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath)) return;

			SelectedParameter.Value = dialog.SelectedPath;
		}


		private void SelectAndEditFile()
		{
			if (SelectedParameter == null) return;

			var menu = new ContextMenu();
			// Edit starts enabled when Value is non-empty. If Value names an existing directory,
			// Edit is disabled and the open dialog starts there. An existing file starts the
			// dialog in its folder. A path that does not exist keeps the C:\ start.
			var enabled = !string.IsNullOrEmpty((string)SelectedParameter.Value);
			var initDir = "C:\\";
			var oldFile = (string)SelectedParameter.Value;
			if (!string.IsNullOrEmpty(oldFile))
			{
				if (File.Exists(oldFile) || Directory.Exists(oldFile))
				{
					var isDir = (File.GetAttributes(oldFile) & FileAttributes.Directory) == FileAttributes.Directory;
					enabled = !isDir;
					initDir = isDir ? oldFile : Path.GetDirectoryName(oldFile);
				}
			}

			// The template parameter also gets an item that calls
			// ReportEngine.SaveReportTemplate(true), then points Value at ReportTemplate.html in
			// the templates folder.
			if (SelectedParameter.Name == "ReportEngineTemplate")
			{
				var saveMenu = new MenuItem
				{
					Header = Properties.Resources.MenuSaveFromResource,
					Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("SaveIcon") as Brush, Width = 16, Height = 16 }
				};
				saveMenu.Click += (sender, args) =>
				{
					ReportEngine.SaveReportTemplate(true);
					SelectedParameter.Value = Path.Combine(Analytic3DataPath.Templates, "ReportTemplate.html");
				};

				menu.Items.Add(saveMenu);
			}

			var selectMenu = new MenuItem
			{
				Header = Properties.Resources.ActionSelectFile,
				Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("OpenIcon") as Brush, Width = 16, Height = 16 }
			};
			selectMenu.Click += (sender, args) =>
			{
				var filter = GetFileFilter(SelectedParameter.Name);
				var dialog = new OpenFileDialog { InitialDirectory = initDir, Filter = filter };
				if (dialog.ShowDialog() != DialogResult.OK) return;

				SelectedParameter.Value = dialog.FileName;
			};

			var editMenu = new MenuItem
			{
				Header = Properties.Resources.CommonEdit,
				IsEnabled = enabled,
				Icon = new Rectangle { Fill = System.Windows.Application.Current.TryFindResource("PencilIcon") as Brush, Width = 16, Height = 16 }
			};
			editMenu.Click += (sender, args) =>
			{
				var file = (string) SelectedParameter.Value;

				if (!File.Exists(file)) return;

				// An .html file opens in notepad from the system directory, so it is edited as
				// text. Other files open through the shell with their associated program. A
				// missing file does nothing.
				if (Path.GetExtension(file) == ".html")
					System.Diagnostics.Process.Start(Path.Combine(Environment.SystemDirectory, "notepad.exe"), file);
				else
					System.Diagnostics.Process.Start(file);
			};

			menu.Items.Add(selectMenu);
			menu.Items.Add(editMenu);
			menu.IsOpen = true;
		}


		/// <summary>
		/// Only ReportEngineTemplate gets an HTML filter. Every other key falls back to all files.
		/// </summary>
		private string GetFileFilter(string key)
		{
			switch (key)
			{
				case "ReportEngineTemplate": return "HTML files|*.html";
			}

			return "All files|*.*";
		}


		private void SelectDate()
		{
			// Converts the mouse position to screen coordinates and offsets the popup 160 left and
			// 20 up from it.
			var m = Mouse.GetPosition(this);
			var p = PointToScreen(m);

			var popup = new Popup
			{
				HorizontalOffset = p.X - 160,
				VerticalOffset = p.Y - 20
			};

			var calendar = new Calendar();
			calendar.SelectedDatesChanged += (sender, args) =>
			{
				var calendar1 = (Calendar) sender;
				if (calendar1 == null || SelectedParameter == null) return;

				var selected = calendar1.SelectedDate;

				if (!selected.HasValue) return;

				// Stores the date as a year-month-day string with zero-padded fields and closes
				// the popup. Moving the mouse out of the popup also closes it without a change.
				SelectedParameter.Value = selected.Value.ToString("yyyy-MM-dd");

				popup.IsOpen = false;
			};

			popup.MouseLeave += (sender, args) => { popup.IsOpen = false; };
			popup.Child = calendar;
			popup.IsOpen = true;
		}


		/// <summary>
		/// The Value cast requires a string. The edited text replaces Value only when the editor
		/// raises Result.
		/// </summary>
		private void EditLongText()
		{
			if (SelectedParameter == null) return;

			var window = new Window
			{
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStyle = WindowStyle.ToolWindow,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				Title = ReportHelper.ReportHelper.GetResValue(SelectedParameter.Name)
			};

			var control = new SimpleTextEditor((string) SelectedParameter.Value);
			window.Content = control;

			control.Result += value =>
			{
				SelectedParameter.Value = value;
				window.Close();
			};

			window.ShowDialog();
		}

		/// <summary>
		/// Picks a specialised editor by parameter Name. Any other name does nothing.
		/// </summary>
		private void AdvancedEditor()
		{
			if (SelectedParameter == null) return;

			switch (SelectedParameter.Name)
			{
				case "ReportEnginePfdMargins":
				{
					EditPdfMargins();
					break;
				}
				case "ReportHeaderLayout":
				case "UserSignatureLayout":
				{
					EditHeaderLayout();
					break;
				}
				case "SampleInfoUserParams":
				{
					ExtrasEditor();
					break;
				}
				case "LimsPassword":
				{
					SetPassword();
					break;
				}
			}
		}

		private void EditPdfMargins()
		{
			if (SelectedParameter == null) return;

			var window = new Window
			{
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStyle = WindowStyle.ToolWindow,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				Title = ReportHelper.ReportHelper.GetResValue(SelectedParameter.Name)
			};

			// PdfMarginsEditor receives the current string value and returns the new one through
			// Result, which replaces Value.
			var control = new PdfMarginsEditor((string)SelectedParameter.Value);
			window.Content = control;

			control.Result += value =>
			{
				SelectedParameter.Value = value;
				window.Close();
			};

			window.ShowDialog();
		}

		private void EditHeaderLayout()
		{
			if (SelectedSettingsSection == null || SelectedParameter == null) return;

			// The layout editor gets a sample line. For the ReportHeader section, it is "[title]"
			// followed by that section's ReportHeader value. For any other section, it is the
			// analyst label with a blank line and an [analyst] placeholder.
			var title = SelectedSettingsSection.Id == "ReportHeader" ? "[title]" + ReportHelper.ReportHelper.GetValue(SelectedSettingsSection, "ReportHeader", "") :
				Report2.Properties.Resources.SampleInfoAnalyst + ": _______________ / [analyst] /";
			var window = new Window
			{
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStyle = WindowStyle.ToolWindow,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				Title = Report2.Properties.Resources.ResourceManager.GetString(SelectedParameter.Name)
			};
			var val = (string)SelectedParameter.Value;
			var control = new LogoLayoutEditor(title, val, false);
			window.Content = control;

			control.Result += value =>
			{
				SelectedParameter.Value = value;
				window.Close();
			};

			window.ShowDialog();
		}

		private void SetPassword()
		{
			if (SelectedParameter == null) return;

			var window = new Window
			{
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStyle = WindowStyle.ToolWindow,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				Title = ReportHelper.ReportHelper.GetResValue(SelectedParameter.Name)
			};
			var panel = new WrapPanel { Margin = new Thickness(5) };
			var passwordBox = new PasswordBox { Width = 300 };
			var applyBtn = new Button { Content = Properties.Resources.Apply, Margin = new Thickness(4, 0, 0, 0) };
			applyBtn.Click += (sender, args) =>
			{
				var pass = passwordBox.Password;
				// The plain password goes only to Settings.LimsPassword. The parameter shows one
				// asterisk per character; for example, a six-character password displays as six
				// asterisks.
				var hiddenPass = string.Join("", pass.Select(p => "*"));

				Settings.LimsPassword = pass;
				SelectedParameter.Value = hiddenPass;
				window.Close();
			};

			panel.Children.Add(passwordBox);
			panel.Children.Add(applyBtn);
			window.Content = panel;
			window.ShowDialog();
		}


		/// <summary>
		/// Value becomes a format code: "R" for no rounding, or F, G or E followed by a digit. F
		/// allows 0 to 9, while G and E allow 1 to 9; for example, picking 3 under F sets "F3".
		/// </summary>
		private void RoundAndTotalsMenu()
		{
			if (SelectedParameter == null) return;

			var menu = new ContextMenu();
			// display totals
			if (SelectedParameter.DisplayTotals >= 0)
			{
				// A negative DisplayTotals hides the toggle. Otherwise any positive value shows as
				// checked, and a click flips it between 0 and 1.
				var displayTotals = new MenuItem
				{
					Header = Properties.Resources.MenuDisplayTotals,
					IsCheckable = true,
					IsChecked = SelectedParameter.DisplayTotals > 0
				};

				displayTotals.Click += (sender, args) =>
				{
					SelectedParameter.DisplayTotals = (sbyte) (SelectedParameter.DisplayTotals > 0 ? 0 : 1);
				};

				menu.Items.Add(displayTotals);
				menu.Items.Add(new Separator());
			}

			// round
			var roundNone = new MenuItem { Header = Properties.Resources.MenuRoundNone };
			roundNone.Click += (sender, args) => SelectedParameter.Value = "R";
			menu.Items.Add(roundNone);

			var roundF = new MenuItem { Header = Properties.Resources.MenuRoundF };
			// The loop variable is not captured. Each handler reads its digit back from the
			// clicked item's Header.
			for (var i = 0; i <= 9; i++)
			{
				var item = new MenuItem {Header = i};
				item.Click += (sender, args) =>
				{
					var number = (MenuItem) sender;
					SelectedParameter.Value = $"F{number?.Header}";
				};

				roundF.Items.Add(item);
			}

			menu.Items.Add(roundF);


			var roundG = new MenuItem { Header = Properties.Resources.MenuRoundG };
			for (var i = 1; i <= 9; i++)
			{
				var item = new MenuItem { Header = i };
				item.Click += (sender, args) =>
				{
					var number = (MenuItem)sender;
					SelectedParameter.Value = $"G{number?.Header}";
				};

				roundG.Items.Add(item);
			}

			menu.Items.Add(roundG);


			var roundE = new MenuItem { Header = Properties.Resources.MenuRoundE };
			for (var i = 1; i <= 9; i++)
			{
				var item = new MenuItem { Header = i };
				item.Click += (sender, args) =>
				{
					var number = (MenuItem)sender;
					SelectedParameter.Value = $"E{number?.Header}";
				};

				roundE.Items.Add(item);
			}

			menu.Items.Add(roundE);
			menu.IsOpen = true;
		}


		/// <summary>
		/// Lists the chromatogram extras in the Input group twice: once under a rename submenu and
		/// once under a delete submenu. The query is lazy, so each loop evaluates it separately.
		/// </summary>
		private void ExtrasEditor()
		{
			// список имен параметров пробирок
			var inputFields = _data.Package.Chromatogram.Extras
				.Where(e => e.Group == "Input");

			// When ProjectSettings is absent or of another type, headers fall back to the extras'
			// names and no passport field is renamed.
			var projectSettings = _data.ProjectSettings as ProjectSettings;

			// меню выбора имени
			var menu = new ContextMenu();

			// переименование поля
			var renameMenu = new MenuItem { Header = Properties.Resources.MenuRenameParameter };
			foreach (var extra in inputFields)
			{
				// The header uses the passport field name for the extra's key when one is found,
				// otherwise the extra's Name.
				var displayName = projectSettings?.PassportFields?.GetName(extra.Key) ?? extra.Name;
				var item = new MenuItem { Header = displayName };
				item.Click += (sender, args) =>
				{
					// Keeps the old name so the passport field with that same name can be renamed
					// together with the extra. DataChanged is raised afterwards.
					var text = extra.Name;
					var window = new Window
					{
						SizeToContent = SizeToContent.WidthAndHeight,
						WindowStyle = WindowStyle.ToolWindow,
						WindowStartupLocation = WindowStartupLocation.CenterScreen,
						Title = Properties.Resources.MenuRenameParameter
					};
					var control = new SimpleTextEditor(text);
					window.Content = control;
					control.Result += value =>
					{
						extra.Name = value;

						var field = projectSettings?.PassportFields?.Fields.FirstOrDefault(f => f.Name == text);
						if (field != null) field.Name = value;

						DataChanged?.Invoke(_data);
						window.Close();
					};
					window.ShowDialog();
				};

				renameMenu.Items.Add(item);
			}
			menu.Items.Add(renameMenu);

			// Удаление поля
			var deleteMenu = new MenuItem { Header = Properties.Resources.MenuDeleteParameter };
			foreach (var extra in inputFields)
			{
				var displayName = projectSettings?.PassportFields?.GetName(extra.Key) ?? extra.Name;
				var item = new MenuItem {Header = displayName};
				// Deletion uses a shared handler that finds the extra by the item's header text.
				item.Click += DeleteInputExtraClick;
				deleteMenu.Items.Add(item);
			}
			menu.Items.Add(deleteMenu);
			menu.IsOpen = true;
		}

		/// <summary>
		/// Searches all extras, not only the Input group, for the first one whose Name equals the
		/// header text, and removes it. Without a match, nothing changes and DataChanged is not
		/// raised.
		/// </summary>
		private void DeleteInputExtraClick(object sender, RoutedEventArgs args)
		{
			var item = (MenuItem)sender;
			var name = item.Header.ToString();
			var extra = _data.Package.Chromatogram.Extras.FirstOrDefault(e => e.Name == name);
			if (extra == null) return;
			_data.Package.Chromatogram.Extras.Remove(extra);
			DataChanged?.Invoke(_data);
		}

		#endregion

		#region About UserControl interface

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the handler to a local before the null check, so a subscriber removed between the
		/// check and the call cannot cause a null invocation.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
