/*
 * Fills a tag-marked Excel template with data about one transformer, one analysis and the results
 * of a chosen calculation plugin, then saves the result as a new workbook. SetSettings receives
 * the plugin settings and the list of calculation plugins to offer. Choosing one in
 * MethodSelectionChanged runs it, stores its results through CalcPluginData and points
 * TemplatePath at the matching template. RunExportReportClick opens that template, puts the sheet
 * named "Отчет" into the shared _worksheet field and calls the export methods in a fixed order;
 * each replaces bracketed tags such as "[Place]" in cells, or expands a tagged template row into
 * one row per item. Header and footer texts and the logo path are stored in the application
 * settings, while the other options are bound through PropertyChanged, with the control acting as
 * its own DataContext.
 */
namespace ExportReportPlugIn
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Win32;

    using OfficeOpenXml;
    using OfficeOpenXml.Style;

    using global::PlugIn;
    using global::PlugIn.Helpers;

    using Image = System.Drawing.Image;
    using Size = System.Drawing.Size;

    #endregion

    /// <summary>
    ///     Логика взаимодействия для ReportControl.xaml
    /// </summary>
    public partial class ReportControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Russian culture used for every date and number parse in the export, so text such as
        /// "0,15" is read with a comma decimal separator and "05.03.2021" is read day first. The
        /// second argument makes it honour any user overrides of the ru-RU settings on this
        /// machine.
        /// </summary>
        private readonly CultureInfo _ru = new CultureInfo("ru-RU", true);
        /// <summary>
        /// Assigned at the start of each RunExportReportClick from the freshly loaded template.
        /// Every Export method and both header/footer methods read and write _worksheet, so they
        /// can only be called after that assignment.
        /// </summary>
        private ExcelWorkbook _workbook;
        private ExcelWorksheet _worksheet;
        /// <summary>
        /// Language code read from the registry in the constructor. Only the exact value "rus"
        /// selects the Russian templates; any other value selects the ".en" variants.
        /// </summary>
        private string _culture;

        /// <summary>
        ///     нормат числа
        /// </summary>
        private string _numberFormat;

        #region Поля

        /// <summary>
        /// Written by ReplaceConclusionForIonol (true when the measured ionol value is below its
        /// limit) and read later in the same export by ExportCalculatedAnalyseOnlyIonol to choose
        /// the minimal-time value.
        /// </summary>
        private bool _isUnderIonol;
        private ReturnedData _calcPluginData;
        private ObservableCollection<Analyse> _analyses;
        private int _accuracy;
        private ObservableCollection<IPlugin> _calcMethods;
        /// <summary>
        /// Index into CalcMethods; -1 means no method is chosen, and MethodSelectionChanged ignores
        /// that value.
        /// </summary>
        private int _selectedMethod;
        private bool _createReportIsEnabled;

        /// <summary>
        ///     предыдущий анализ
        /// </summary>
        private Analyse _previousAnalyse;

        private string _outputFolder;
        private string _templatePath;
        private string _outputFile;
        private string _laboratory;
        private string _protocolNumber;
        private bool _isOpenAfterSave;
        /// <summary>
        /// The first flag is the user's choice to put the graphical conclusion into the report; the
        /// second says whether the current calculation data actually carries an image.
        /// </summary>
        private bool _isUsingGraphicalConclusion;
        private bool _isGraphicalConclusionExist;
        private bool _isAddHeaderFooter;
        private bool _isAddGasRatios;

        #endregion

        /// <summary>
        ///     конструктор
        /// </summary>
        public ReportControl()
        {
            InitializeComponent();
            // The control is its own binding source, so the XAML bindings resolve to the
            // properties below and are refreshed through OnPropertyChanged.
            DataContext = this;
            // Must run before the template path is built, because the Russian or English file name
            // depends on this value.
            _culture = Registr.GetRegistrValue(@"Rennodex\Panels", "Language");
            _calcMethods = new ObservableCollection<IPlugin>();
            DefectiveTransformers = new List<DefectiveTransformer>();
            // Default template until a calculation method is chosen. MethodSelectionChanged later
            // overwrites it with the template that matches the chosen plugin.
            TemplatePath = Path.Combine(GetTemplateFolderPath(), _culture.Equals("rus") ? "RdTemplate.xlsx" : "RdTemplate.en.xlsx");
            OutputFolder = GetReportDefaultPath();
            // Starting at -1 leaves report creation disabled until the user picks a method.
            SelectedMethod = -1;
            IsOpenAfterSave = true;
            IsAddGasRatios = false;
            // Default file-name pattern. For a transformer "T1" analysed on 05.03.2021,
            // GetOutputFile turns it into "T105.03.2021.xlsx" inside OutputFolder.
            OutputFile = "%TransformerName%%AnalysisDate%";
        }

        #region Свойства

        /// <summary>
        /// Kept from SetSettings and handed to each calculation plugin in MethodSelectionChanged
        /// before the plugin runs.
        /// </summary>
        private PluginSettings Settings { get; set; }

        /// <summary>
        ///     Дефект
        /// </summary>
        public Defect Defects { get; set; }

        /// <summary>
        ///     данные расчетов
        /// </summary>
        public ReturnedData CalcPluginData
        {
            get => _calcPluginData;

            // Besides storing the value, the setter copies the calculated rows and the gas ratios
            // into their own properties, which the export methods read.
            set
            {
                _calcPluginData = value;
                // A null value gives empty lists. With empty lists the table exports insert no
                // rows, but any First() call on them fails and ends the export in the outer catch.
                CalculationAnalyses = CalcPluginData != null ? CalcPluginData.CalculatedData : new List<CalculationAnalyse>();
                Attitudes = CalcPluginData != null ? CalcPluginData.Attitudes : new List<Attitude>();

                // The flag is cleared first so that a stale true from earlier data does not
                // survive. Only a non-empty Image sets it again; when Image is empty,
                // GraphicalConclusion and GraphicalImage keep their earlier values.
                IsGraphicalConclusionExist = false;
                if (CalcPluginData != null && !string.IsNullOrEmpty(CalcPluginData.Image))
                {
                    GraphicalConclusion = CalcPluginData.GraphicalConclusion;
                    GraphicalImage = CalcPluginData.Image;
                    IsGraphicalConclusionExist = true;
                }
            }
        }

        /// <summary>
        ///     Отношение
        /// </summary>
        public List<Attitude> Attitudes { get; set; }

        /// <summary>
        ///     данные расчетов
        /// </summary>
        private List<CalculationAnalyse> CalculationAnalyses { get; set; }

        /// <summary>
        ///     список анализов
        /// </summary>
        public ObservableCollection<Analyse> Analyses
        {
            get => _analyses;
            set
            {
                // The list is stored before AnalysesListChanged runs, because that method
                // enumerates Analyses; the change notification comes last.
                _analyses = value;
                AnalysesListChanged();
                OnPropertyChanged("Analyses");
            }
        }

        /// <summary>
        ///     действия выполняемые при изменении списка анализов
        /// </summary>
        private void AnalysesListChanged()
        {
            // Leaves _previousAnalyse on the last analysis in list order that differs from
            // SelectedAnalyse under the != operator. For [A, B, C] with C selected, the result is
            // B; with B selected, the result is C. SetSettings assigns Analyses before
            // SelectedAnalyse, so this comparison sees the selection from before that call. If
            // every item matches the selection, or the list is empty, the field keeps its old
            // value.
            foreach (var analyse in Analyses.Where(analyse => analyse != SelectedAnalyse))
            {
                _previousAnalyse = analyse;
            }
        }

        /// <summary>
        ///     точность
        /// </summary>
        public int Accuracy
        {
            get => _accuracy;
            set
            {
                _accuracy = value;
                OnPropertyChanged("Accuracy");
            }
        }

        /// <summary>
        ///     доступные методики расчета
        /// </summary>
        public ObservableCollection<IPlugin> CalcMethods
        {
            get => _calcMethods;
            set
            {
                _calcMethods = value;
                OnPropertyChanged("CalcMethods");
            }
        }

        /// <summary>
        ///     выбранный метод рассчета
        /// </summary>
        public int SelectedMethod
        {
            get => _selectedMethod;
            set
            {
                _selectedMethod = value;
                // Any index of 0 or above enables the report. The backing field is written
                // directly here, so only later CreateReportIsEnabled assignments raise a
                // notification for that flag.
                _createReportIsEnabled = _selectedMethod >= 0;
                OnPropertyChanged("SelectedMethod");
            }
        }

        /// <summary>
        ///     можно ли создавать отчет
        /// </summary>
        public bool CreateReportIsEnabled
        {
            get => _createReportIsEnabled;
            set
            {
                _createReportIsEnabled = value;
                OnPropertyChanged("CreateReportIsEnabled");
            }
        }

        /// <summary>
        ///     выбранное оборудование
        /// </summary>
        public Transformer SelectedTransformer { get; set; }

        /// <summary>
        ///     выбранный анализ
        /// </summary>
        public Analyse SelectedAnalyse { get; set; }

        /// <summary>
        ///     папка для сохранения
        /// </summary>
        public string OutputFolder
        {
            get => _outputFolder;
            set
            {
                _outputFolder = value;
                OnPropertyChanged("OutputFolder");
            }
        }

        /// <summary>
        ///     путь к шаблону
        /// </summary>
        public string TemplatePath
        {
            get => _templatePath;
            set
            {
                _templatePath = value;
                OnPropertyChanged("TemplatePath");
            }
        }

        /// <summary>
        ///     путь к выходному файлу
        /// </summary>
        public string OutputFile
        {
            get => _outputFile;
            set
            {
                _outputFile = value;
                OnPropertyChanged("OutputFile");
            }
        }

        /// <summary>
        ///     лаборатоиря
        /// </summary>
        public string Laboratory
        {
            get => _laboratory;
            set
            {
                _laboratory = value;
                OnPropertyChanged("Laboratory");
            }
        }

        /// <summary>
        ///     Номер протокола
        /// </summary>
        public string ProtocolNumber
        {
            get => _protocolNumber;
            set
            {
                _protocolNumber = value;
                OnPropertyChanged("ProtocolNumber");
            }
        }

        /// <summary>
        ///     открывать ли отчет после сохранения
        /// </summary>
        public bool IsOpenAfterSave
        {
            get => _isOpenAfterSave;
            set
            {
                _isOpenAfterSave = value;
                OnPropertyChanged("IsOpenAfterSave");
            }
        }

        /// <summary>
        ///     графическое заключение
        /// </summary>
        private string GraphicalConclusion { get; set; }

        /// <summary>
        ///     графическая картинка
        /// </summary>
        private string GraphicalImage { get; set; }

        /// <summary>
        ///     содержится ли графическое заключение в протоколе
        /// </summary>
        public bool IsUsingGraphicalConclusion
        {
            get => _isUsingGraphicalConclusion;
            set
            {
                _isUsingGraphicalConclusion = value;
                OnPropertyChanged("IsUsingGraphicalConclusion");
            }
        }

        /// <summary>
        ///     доступно ли графическое заключение
        /// </summary>
        public bool IsGraphicalConclusionExist
        {
            get => _isGraphicalConclusionExist;
            set
            {
                _isGraphicalConclusionExist = value;
                OnPropertyChanged("IsGraphicalConclusionExist");
            }
        }

        /// <summary>
        ///     Добавить на лист верхний и нижний колонтитул (картинка вверху справа, нумерация страниц)
        /// </summary>
        public bool IsAddHeaderFooter
        {
            get => _isAddHeaderFooter;
            set
            {
                _isAddHeaderFooter = value;
                OnPropertyChanged("IsAddHeaderFooter");
            }
        }

        /// <summary>
        ///     Добавлять ли распчитанные отношения по всем методикам
        /// </summary>
        public bool IsAddGasRatios
        {
            get => _isAddGasRatios;
            set
            {
                _isAddGasRatios = value;
                OnPropertyChanged("IsAddGasRatios");
            }
        }

        /// <summary>
        ///     дефектные трансформаторы
        /// </summary>
        private List<DefectiveTransformer> DefectiveTransformers { get; set; }

        /// <summary>
        ///     Левый Колонтитул
        /// </summary>
        public string LeftHeaderText
        {
            // The header texts are stored in the application-wide settings object and saved on
            // every set, so they persist between sessions and are shared by every instance of this
            // control.
            get => Properties.Settings.Default.LeftHeaderText;
            set
            {
                Properties.Settings.Default.LeftHeaderText = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("LeftHeaderText");
            }
        }

        /// <summary>
        ///     Правый Колонтитул
        /// </summary>
        public string RightHeaderText
        {
            get => Properties.Settings.Default.RightHeaderText;
            set
            {
                Properties.Settings.Default.RightHeaderText = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("RightHeaderText");
            }
        }

        /// <summary>
        ///     Центр Колонтитула
        /// </summary>
        public string CenterHeaderText
        {
            get => Properties.Settings.Default.CenterHeaderText;
            set
            {
                Properties.Settings.Default.CenterHeaderText = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("CenterHeaderText");
            }
        }

        /// <summary>
        ///     Путь к картинке с логотипом
        /// </summary>
        public string LogoPath
        {
            // Read by AddHeaderFooter, which loads the image only when a file exists at this path.
            get => Properties.Settings.Default.LogoPath;
            set
            {
                Properties.Settings.Default.LogoPath = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("LogoPath");
            }
        }

        /// <summary>
        ///     Место расположения изображения на колонтитуле
        /// </summary>
        public HeaderFooterLocation ImageHeaderFooterLocation
        {
            get => Properties.Settings.Default.ImageHeaderFooterLocation;
            set
            {
                // Returning early on an unchanged value avoids rewriting the settings file and
                // raising a notification when bindings echo the same location back.
                if (Properties.Settings.Default.ImageHeaderFooterLocation == value)
                {
                    return;
                }

                Properties.Settings.Default.ImageHeaderFooterLocation = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged("ImageHeaderFooterLocation");
            }
        }

        #endregion

        /// <summary>
        /// Установка настроек
        /// </summary>
        /// <param name="settings">
        /// Настройки плагина
        /// </param>
        public void SetSettings(PluginSettings settings)
        {
            // Both options are reset on every call, so each new settings object starts with no
            // graphical conclusion and no header/footer.
            IsUsingGraphicalConclusion = false;
            IsAddHeaderFooter = false;
            Settings = settings;
            // Accuracy is assigned before _numberFormat is computed at the end of this method,
            // because GetNumberFormatByAccuracy reads it.
            Accuracy = settings.Accuracy;
            // Assigning Analyses runs AnalysesListChanged while SelectedAnalyse still holds the
            // previous selection; SelectedAnalyse is replaced on the next line.
            Analyses = settings.Analyses;
            SelectedAnalyse = settings.SelectedAnalyse;
            SelectedTransformer = settings.SelectedTransformer;
            Defects = settings.Defects;
            // Clearing the image path stops a picture from an earlier run being inserted by
            // ExportGraphicalMethodData.
            GraphicalImage = string.Empty;
            DefectiveTransformers = settings.DefectiveTransformers;

            // The list is refilled from scratch. Disabled plugins are left out, and so are the
            // plugins whose names match the report-export and graphical-method resource names, so
            // only calculation methods can be selected.
            CalcMethods.Clear();
            foreach (var item in settings.Plugins.Where(
                item => !item.PluginName.Equals(SysavanPlugin.Properties.Resources.EnergyViewModel_PluginRun_Экспорт_отчета_в_Excel) && !item.PluginName.Equals(Properties.Resources.ReportControl_SetSettings_Графический_метод) && item.IsEnabled))
            {
                CalcMethods.Add(item);
            }

            // Export stays disabled until MethodSelectionChanged runs a method, even if
            // SelectedMethod still holds an index from before.
            CreateReportIsEnabled = false;
            // Computed once per SetSettings call; changing Accuracy later does not update the
            // format used by the export methods.
            _numberFormat = GetNumberFormatByAccuracy();
        }

        /// <summary>
        /// Получение числового формата в зависимости от точности
        /// </summary>
        /// <returns>
        /// Числовой формат
        /// </returns>
        private string GetNumberFormatByAccuracy()
        {
            // Appends one "0" per decimal place: Accuracy 3 gives "0.000", and an Accuracy of 0 or
            // less gives just "0.".
            var format = "0.";
            for (var i = 0; i < Accuracy; i++)
            {
                format += "0";
            }

            return format;
        }

        #region Обработчики событий

        /// <summary>
        /// Обработчик события нажатия кнопки выбора файла
        /// </summary>
        /// <param name="sender">
        /// Объект вызвавший событие
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void OpenFileClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens in the template folder and lists only .xlsx files; cancelling keeps
            // the current TemplatePath.
            var ofd = new OpenFileDialog { InitialDirectory = GetTemplateFolderPath(), Filter = @"Excel files (.xlsx)|*.xlsx" };
            if (ofd.ShowDialog() == false)
            {
                return;
            }

            TemplatePath = ofd.FileName;
        }

        /// <summary>
        /// Обработчик события нажатия кнопки выбора директории
        /// </summary>
        /// <param name="sender">
        /// Объект вызвавший событие
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void OpenFolderClick(object sender, RoutedEventArgs e)
        {
            // A WinForms folder dialog is used here, and only an OK result is accepted.
            var folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.Description = Properties.Resources.ReportControl_OpenFolderClick_Выберите_папку;
            folderDlg.RootFolder = System.Environment.SpecialFolder.MyComputer;
            if (folderDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // A case-insensitive substring test, so any path containing "windows" or "program
            // files" anywhere, such as "D:\Windows Reports", is refused silently and the previous
            // folder is kept.
            if (folderDlg.SelectedPath.ToLower().Contains("windows")
                || folderDlg.SelectedPath.ToLower().Contains("program files"))
            {
                return;
            }

            OutputFolder = folderDlg.SelectedPath;
        }

        /// <summary>
        /// Обработчик события нажатия кнопки выбора формата
        /// </summary>
        /// <param name="sender">
        /// Объект вызвавший событие
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void FileFormatClick(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a normal click instead of requiring a right
            // click.
            if (FileFormat.ContextMenu != null)
            {
                FileFormat.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Обработчик события нажатия кнопок пунктов контекстного меню
        /// </summary>
        /// <param name="sender">
        /// Объект вызвавший событие
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void SelectVariable(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // The menu item's Tag text is appended to the pattern. Only the five placeholders that
            // GetOutputFile replaces turn into values; any other text stays literal, subject to
            // its character filter.
            OutputFile += menuItem.Tag.ToString();
        }

        /// <summary>
        /// Обработчик события нажатия кнопки открытия шаблона
        /// </summary>
        /// <param name="sender">
        /// Объект вызвавший событие
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void EditTemplateClick(object sender, RoutedEventArgs e)
        {
            // A missing template file makes the button do nothing.
            if (!File.Exists(TemplatePath))
            {
                return;
            }

            try
            {
                // Starting a process with a document path opens it in the application associated
                // with .xlsx. Failures are logged rather than shown.
                Process.Start(TemplatePath);
            }
            catch (Exception exp)
            {
                Logger.Write(exp);
            }
        }

        /// <summary>
        /// Обработчик события нажатия кнопки сохранения
        /// </summary>
        /// <param name="sender">
        /// Объект вызвавший событие
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void RunExportReportClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The output path is built first, from the selected transformer and analysis. If
                // either is null, the exception lands in the catch below before any file is
                // touched.
                var outputFile = GetOutputFile();
                if (string.IsNullOrEmpty(outputFile))
                {
                    return;
                }

                // EPPlus loads the template into memory. The result is written with SaveAs to a
                // separate file, so the template itself is not changed.
                var package = new ExcelPackage(new FileInfo(TemplatePath));
                _workbook = package.Workbook;
                // A template without a sheet named "Отчет" ends the export silently, with no file
                // written and no message.
                _worksheet = _workbook.Worksheets["Отчет"];
                if (_worksheet == null)
                {
                    return;
                }

                // Plain cell tags are filled first, while the sheet still has its template layout.
                ExportTransformerData();

                // Must run before ExportAnalyseData. It overwrites SelectedAnalyse.AnalyseOperator
                // with a conclusion text that the [AnalyseOperator] tag then writes, and it sets
                // _isUnderIonol for the ionol table. The change is made on the selected analysis
                // object itself, so it remains after the export.
                if (TemplatePath.Contains("Ionol"))
                {
                    ReplaceConclusionForIonol();
                }

                ExportAnalyseData();
                ExportDefectData();

                // Ionol templates get a single calculated row for ionol; every other template gets
                // one row per calculated gas.
                if (TemplatePath.Contains("Ionol"))
                {
                    ExportCalculatedAnalyseOnlyIonol();
                }
                else
                {
                    ExportCalculatedAnalyseTable();
                }

                // Runs after the calculated table has been expanded, and scans the sheet again so
                // that the row it may delete is found at its current position.
                ExportGasRatios(IsAddGasRatios);

                // These optional steps are chosen by substrings anywhere in TemplatePath, folder
                // names included.
                if (TemplatePath.Contains("DefectiveTransformers"))
                {
                    ExportDefectiveTransformers();
                }

                if (TemplatePath.Contains("TransformerInfo"))
                {
                    ExportAllAnalysesFromEquipments();
                }

                // Always called so that a [GraphicalMethod] tag is cleared even when no picture is
                // inserted.
                ExportGraphicalMethodData();
                if (IsAddHeaderFooter)
                {
                    AddHeaderFooter();
                }

                package.SaveAs(new FileInfo(outputFile));
                package.Dispose();
                // Opens the saved report in the application associated with .xlsx.
                if (IsOpenAfterSave)
                {
                    Process.Start(outputFile, "");
                }
            }
            catch (Exception ex)
            {
                // Only this one HRESULT produces the file-name message; every other exception is
                // only written to the log. The output path is rebuilt here, and the text after the
                // last backslash becomes the shown name, for example "C:\Reports\T1.xlsx" gives
                // "T1.xlsx".
                if (Marshal.GetHRForException(ex) == -2146233079)
                {
                    var str = GetOutputFile();
                    var fileName = str.Substring(str.LastIndexOf('\\') + 1);
                    var message = string.Format(Properties.Resources.Msg_FileIsExistHeader, fileName);
                    System.Windows.MessageBox.Show(
                            string.Format(Properties.Resources.Msg_FileIsExistMsg, fileName),
                            message,
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                }
                else
                {
                    Logger.Write(ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Экспорт данных об оборудовании
        /// </summary>
        private void ExportTransformerData()
        {
            // Every cell of the used range is compared, as a whole, with the tags below. A cell
            // must hold exactly a tag such as "[Place]"; text like "Place: [Place]" is left
            // unchanged. Empty cells are skipped.
            for (var row = 1; row <= _worksheet.Dimension.End.Row; row++)
            {
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[row, col].Value == null)
                    {
                        continue;
                    }

                    var tag = _worksheet.Cells[row, col].Value.ToString();
                    switch (tag)
                    {
                        case "[Transformator]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.TransformerName;
                            break;
                        case "[Place]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.Place;
                            break;
                        case "[Station]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.Station;
                            break;
                        case "[Number]":
                            _worksheet.Cells[row, col].Value = ProtocolNumber;
                            break;
                        case "[ReportDate]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = "yyyy-MM-dd hh:mm:ss";
                            // The analysis date string is parsed as a ru-RU date and written back
                            // as text, so "05.03.2021 14:30" becomes "05.03.2021".
                            _worksheet.Cells[row, col].Value = $"{DateTime.Parse(SelectedAnalyse.AnalyseDate, _ru):dd.MM.yyyy}";
                            break;
                        case "[CurrentDate]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = "yyyy-MM-dd hh:mm:ss";
                            _worksheet.Cells[row, col].Value = $"{DateTime.Now:dd.MM.yyyy}";
                            break;
                        case "[VoltageClass]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.VoltageClass;
                            break;
                        case "[PlantNumber]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.PlantNum;
                            break;
                        case "[Capacity]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.TransformerCapacity;
                            break;
                        case "[BeginWorkDate]":
                            // ToShortDateString formats with the current thread culture, unlike
                            // the date texts above, which are always dd.MM.yyyy.
                            _worksheet.Cells[row, col].Value = SelectedTransformer.BeginWorkDate.ToShortDateString();
                            break;
                        case "[Model]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.TransformerModel;
                            break;
                        case "[OilType]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.OilType;
                            break;
                        case "[OilProtectionType]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.OilProtectionType;
                            break;
                        case "[NextAnalyseDate]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.NextAnalyseDate.ToShortDateString();
                            break;
                        case "[Plant]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.Plant;
                            break;
                        case "[CreateDate]":
                            _worksheet.Cells[row, col].Value = SelectedTransformer.CreateDate.ToShortDateString();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Экспорт данных об анализе
        /// </summary>
        private void ExportAnalyseData()
        {
            // Same whole-cell tag scan as ExportTransformerData, filled from SelectedAnalyse and
            // the calculated rows.
            for (var row = 1; row <= _worksheet.Dimension.End.Row; row++)
            {
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[row, col].Value == null)
                    {
                        continue;
                    }

                    var tag = _worksheet.Cells[row, col].Value.ToString();
                    switch (tag)
                    {
                        case "[SamplingReason]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.SamplingReason;
                            break;
                        case "[OilTemperature]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.OilTemperature;
                            break;
                        case "[SamplingOperator]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.SamplingOperator;
                            break;
                        case "[ChargeInSampling]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.ChargeInSampling;
                            break;
                        case "[SamplingDate]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = "yyyy-MM-dd hh:mm:ss";
                            _worksheet.Cells[row, col].Value = $"{DateTime.Parse(SelectedAnalyse.SamplingDate, _ru):dd.MM.yyyy}";
                            break;
                        case "[AnalyseDate]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = "yyyy-MM-dd hh:mm:ss";
                            _worksheet.Cells[row, col].Value = $"{DateTime.Parse(SelectedAnalyse.AnalyseDate, _ru):dd.MM.yyyy}";
                            break;
                        case "[AnalyseOperator]":
                            // Double line breaks become a single '\r' before the lines are
                            // counted. "A\n\nB" becomes "A\rB", which gives 2 parts and a row
                            // height of 30. "A\r\nB" splits into 3 parts, one of them empty, which
                            // gives 45.
                            var operators = SelectedAnalyse.AnalyseOperator.Replace("\n\n", "\r");
                            var sites = operators.Split('\r', '\n');
                            _worksheet.Row(row).Height = 15 * sites.Length;
                            _worksheet.Cells[row, col].RichText.Text = operators;
                            // The text cell is merged with the eight cells to its right, nine
                            // cells in all, so long conclusions have room.
                            _worksheet.Cells[row, col, row, col + 8].Merge = true;
                            _worksheet.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center; 
                            break;
                        case "[PreviousAnalyseDate]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = "yyyy-MM-dd hh:mm:ss";
                            // Both this tag and [AbsValueOneHeader] take the header of the first
                            // calculated row's AbsValueOne. An empty CalculationAnalyses list
                            // makes First throw, which ends the export.
                            _worksheet.Cells[row, col].Value = $"{DateTime.Parse(CalculationAnalyses.First().AbsValueOne.Header, _ru):dd.MM.yyyy}";

                            break;
                        case "[AbsValueOneHeader]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = "yyyy-MM-dd hh:mm:ss";
                            _worksheet.Cells[row, col].Value = $"{DateTime.Parse(CalculationAnalyses.First().AbsValueOne.Header, _ru):dd.MM.yyyy}";
                            break;
                        case "[AbsValueTwoHeader]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = "yyyy-MM-dd hh:mm:ss";
                            _worksheet.Cells[row, col].Value = $"{DateTime.Parse(CalculationAnalyses.First().AbsValueTwo.Header, _ru):dd.MM.yyyy}";
                            break;
                        case "[SamplingPlace]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.SamplingPlace;
                            break;
                        case "[IncreaseFactors]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.FactorIncrease;
                            break;
                        case "[DecreaseFactors]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.FactorDecrease;
                            break;
                        case "[FreeGas]":
                            _worksheet.Cells[row, col].Value = SelectedAnalyse.FreeGas;
                            break;
                        case "[TotalGas1]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            // GetTotalGas is recomputed for each tag; the first element is the sum
                            // of the first values and the last is the sum of the second values.
                            _worksheet.Cells[row, col].Value = GetTotalGas().First();
                            break;
                        case "[TotalGas2]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                            _worksheet.Cells[row, col].Value = GetTotalGas().Last();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Заменить экспортируемое заключение в зависимости от вырезки ионола из состава газов
        /// </summary>
        private void ReplaceConclusionForIonol()
        {
            // Only the text before the first '+' is parsed, with ru-RU rules. A measured "0,15"
            // against a limit of "0,2" gives 0.15 < 0.2, so the defect conclusion is chosen.
            double measuredValue = double.Parse(SelectedAnalyse.Ionol.MeasuredValue.Split('+')[0], _ru);
            double limitValue = double.Parse(SelectedAnalyse.Ionol.LimitValue, _ru);

            // The comparison is strict, so a value equal to the limit gets the normal conclusion.
            if (measuredValue < limitValue)
            {
                SelectedAnalyse.AnalyseOperator = Properties.Resources.ReportControl_ConclusionForIonol_Defect;
                _isUnderIonol = true;
            }
            else
            {
                SelectedAnalyse.AnalyseOperator = Properties.Resources.ReportControl_ConclusionForIonol_Normal;
                _isUnderIonol = false;
            }
        }

        /// <summary>
        /// Экспорт данных о дефекте
        /// </summary>
        private void ExportDefectData()
        {
            // Same whole-cell tag scan, filled from Defects, which SetSettings takes from the
            // plugin settings.
            for (var row = 1; row <= _worksheet.Dimension.End.Row; row++)
            {
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[row, col].Value == null)
                    {
                        continue;
                    }

                    var tag = _worksheet.Cells[row, col].Value.ToString();
                    switch (tag)
                    {
                        case "[ViewDefect]":
                            _worksheet.Cells[row, col].Value = Defects.ViewDefect;
                            break;
                        case "[TypeDefect]":
                            _worksheet.Cells[row, col].Value = Defects.TypeDefect;
                            break;
                        case "[ElaborationDefect]":
                            _worksheet.Cells[row, col].Value = Defects.ElaborationDefect;
                            break;
                        case "[MainGasDefect]":
                            _worksheet.Cells[row, col].Value = Defects.MainGasDefect;
                            break;
                        case "[RelativeSpeedDefect]":
                            _worksheet.Cells[row, col].Value = Defects.RelativeSpeedDefect;
                            break;
                        case "[AttitudeDefect]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Value = Defects.TypeDefect;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// отношения между газами
        /// </summary>
        private void ExportGasRatios(bool isAddRatios)
        {
            // Holds the row just above the [C2H2DivC2H4] tag; 0 means that tag was not found.
            var areRatiosRemove = 0;
            for (var row = 1; row <= _worksheet.Dimension.End.Row; row++)
            {
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[row, col].Value == null)
                    {
                        continue;
                    }

                    var tag = _worksheet.Cells[row, col].Value.ToString();
                    switch (tag)
                    {
                        case "[C2H2DivC2H4]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            // Only the first Attitudes entry is used for every ratio.
                            _worksheet.Cells[row, col].Value = Attitudes.First().C2H2DivC2H4;
                            areRatiosRemove = row - 1;
                            break;
                        case "[CH4DivH2]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Value = Attitudes.First().CH4DivH2;
                            break;
                        case "[C2H4DivC2H6]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Value = Attitudes.First().C2H4DivC2H6;
                            break;
                        case "[CO2DivCO]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Value = Attitudes.First().CO2DivCO;
                            break;
                        case "[C2H2DivCH4Doernenburg]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Value = Attitudes.First().C2H2DivCH4Doernenburg;
                            break;
                        case "[C2H6DivC2H2Doernenburg]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Value = Attitudes.First().C2H6DivC2H2Doernenburg;
                            break;
                        case "[C2H6DivCH4]":
                            _worksheet.Cells[row, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[row, col].Value = Attitudes.First().C2H6DivCH4;
                            break;
                    }
                }
            }

            // When ratios are not wanted, six rows starting at that row are deleted, including the
            // values just written. With the tag in row 40, rows 39 to 44 go. A tag in row 1 gives
            // 0, so nothing is deleted.
            if (!isAddRatios && areRatiosRemove != 0)
            {
                _worksheet.DeleteRow(areRatiosRemove, 6, true);
            }
        }

        /// <summary>
        /// экспорт таблицы с дефектными трансформаторами
        /// </summary>
        private void ExportDefectiveTransformers()
        {
            // Any cell containing the "[DefTrans" prefix marks the template row. If there is none,
            // the method returns and the sheet is left as it is.
            var templateTag = GetAddressByTag(_worksheet, "[DefTrans");
            if (string.IsNullOrEmpty(templateTag))
            {
                return;
            }

            var templateTagExcelAddress = new ExcelAddressBase(templateTag);
            var startRow = templateTagExcelAddress.Start.Row;
            // New rows go directly below the template row, which keeps its tags so every inserted
            // row can look them up by column.
            var insertRow = startRow + 1;

            // A null list returns before the template row is deleted, so its tags stay in the
            // report. An empty list inserts nothing and still deletes the template row.
            if (DefectiveTransformers == null)
            {
                return;
            }

            var index = 1;
            foreach (var defectiveTransformer in DefectiveTransformers)
            {
                // Inserting below the template row pushes the rows under it down, while startRow
                // keeps pointing at the tags.
                _worksheet.InsertRow(insertRow, 1);
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[startRow, col].Value == null)
                    {
                        continue;
                    }

                    // Every column that has a tag in the template row is right-aligned in the new
                    // row, whatever value it then receives.
                    _worksheet.Cells[insertRow, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    var tag = _worksheet.Cells[startRow, col].Value.ToString();
                    switch (tag)
                    {
                        case "[DefTransTransformerStation]":
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.Station;
                            break;
                        case "[DefTransTransformerPlace]":
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.Place;
                            break;
                        case "[DefTransTransformerName]":
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.TransformerName;
                            break;
                        case "[DefTransIndexNumber]":
                            // Numbering starts at 1 and follows the order of
                            // DefectiveTransformers.
                            _worksheet.Cells[insertRow, col].Value = index;
                            break;
                        case "[DefTransPlantNumber]":
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.PlantNum;
                            break;
                        case "[DefTransH2Value]":
                            // The font is red when the gas's Color text equals "Red" and black
                            // otherwise. The value is the text before the first '+', parsed with
                            // ru-RU rules.
                            _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.H2.Color.Equals("Red") ? Color.Red : Color.Black);
                            _worksheet.Cells[insertRow, col].Value = double.Parse(defectiveTransformer.LastAnalyse.H2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[DefTransCH4Value]":
                            _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.CH4.Color.Equals("Red") ? Color.Red : Color.Black);
                            _worksheet.Cells[insertRow, col].Value = double.Parse(defectiveTransformer.LastAnalyse.CH4.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[DefTransC2H2Value]":
                            _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.C2H2.Color.Equals("Red") ? Color.Red : Color.Black);
                            _worksheet.Cells[insertRow, col].Value = double.Parse(defectiveTransformer.LastAnalyse.C2H2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[DefTransC2H4Value]":
                            _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.C2H4.Color.Equals("Red") ? Color.Red : Color.Black);
                            _worksheet.Cells[insertRow, col].Value = double.Parse(defectiveTransformer.LastAnalyse.C2H4.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[DefTransC2H6Value]":
                            _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.C2H6.Color.Equals("Red") ? Color.Red : Color.Black);
                            _worksheet.Cells[insertRow, col].Value = double.Parse(defectiveTransformer.LastAnalyse.C2H6.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[DefTransCOValue]":
                            _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.CO.Color.Equals("Red") ? Color.Red : Color.Black);
                            _worksheet.Cells[insertRow, col].Value = double.Parse(defectiveTransformer.LastAnalyse.CO.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[DefTransCO2Value]":
                            _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.CO2.Color.Equals("Red") ? Color.Red : Color.Black);
                            _worksheet.Cells[insertRow, col].Value = double.Parse(defectiveTransformer.LastAnalyse.CO2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[DefTransO2Value]":
                            // These four gases may be absent. They are written as their raw text
                            // before '+', without parsing, or as "-" when missing.
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.LastAnalyse.O2 != null ? defectiveTransformer.LastAnalyse.O2.MeasuredValue.Split('+')[0] : "-";
                            break;
                        case "[DefTransN2Value]":
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.LastAnalyse.N2 != null ? defectiveTransformer.LastAnalyse.N2.MeasuredValue.Split('+')[0] : "-";
                            break;
                        case "[DefTransH2OValue]":
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.LastAnalyse.H2O != null ? defectiveTransformer.LastAnalyse.H2O.MeasuredValue.Split('+')[0] : "-";
                            break;
                        case "[DefTransIonolValue]":
                            _worksheet.Cells[insertRow, col].Value = defectiveTransformer.LastAnalyse.Ionol != null ? defectiveTransformer.LastAnalyse.Ionol.MeasuredValue.Split('+')[0] : "-";
                            break;
                        case "[DefTransECxHyValue]":
                            // Only devices of type Enter get the hydrocarbon sum CH4 + C2H2 + C2H4
                            // + C2H6, so values of 1, 2, 3 and 4 give 10. Its font is red only
                            // when both H2 and C2H2 are marked "Black". Other devices get an empty
                            // cell.
                            if (defectiveTransformer.DeviceType == DeviceType.Enter)
                            {
                                    _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(defectiveTransformer.LastAnalyse.H2.Color.Equals("Black") && defectiveTransformer.LastAnalyse.C2H2.Color.Equals("Black") ? Color.Red : Color.Black);
                                    var gasSum = double.Parse(defectiveTransformer.LastAnalyse.CH4.MeasuredValue.Split('+')[0], _ru) + double.Parse(defectiveTransformer.LastAnalyse.C2H2.MeasuredValue.Split('+')[0], _ru) + double.Parse(defectiveTransformer.LastAnalyse.C2H4.MeasuredValue.Split('+')[0], _ru) + double.Parse(defectiveTransformer.LastAnalyse.C2H6.MeasuredValue.Split('+')[0], _ru);
                                    _worksheet.Cells[insertRow, col].Value = gasSum;
                            }
                            else
                            {
                                _worksheet.Cells[insertRow, col].Value = string.Empty;
                            }

                            break;
                    }
                }

                insertRow++;
                index++;
            }

            // Removing the template row moves the filled rows up by one. With the template in row
            // 10 and three items, rows 11 to 13 are filled, and the data ends up in rows 10 to 12.
            _worksheet.DeleteRow(startRow);
        }

        /// <summary>
        /// экспорт расчетной таблицы
        /// </summary>
        private void ExportCalculatedAnalyseTable()
        {
            // Same row-expansion scheme as ExportDefectiveTransformers, with one row per
            // calculated gas. Any cell containing "[Calculated" marks the template row.
            var templateTag = GetAddressByTag(_worksheet, "[Calculated");
            if (string.IsNullOrEmpty(templateTag))
            {
                return;
            }

            var templateTagExcelAddress = new ExcelAddressBase(templateTag);
            var startRow = templateTagExcelAddress.Start.Row;
            var insertRow = startRow + 1;

            // A null list leaves the template row in place; an empty list just removes it.
            if (CalculationAnalyses == null)
            {
                return;
            }

            foreach (var calculationAnalyse in CalculationAnalyses)
            {
                _worksheet.InsertRow(insertRow, 1);
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[startRow, col].Value == null)
                    {
                        continue;
                    }

                    _worksheet.Cells[insertRow, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    var tag = _worksheet.Cells[startRow, col].Value.ToString();
                    switch (tag)
                    {
                        case "[CalculatedName]":
                            _worksheet.Cells[insertRow, col].Value = calculationAnalyse.Name;
                            break;
                        case "[CalculatedAbsValueOne]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            // A red font marks a value flagged as exceeding its limit.
                            if (calculationAnalyse.AbsValueOne.Excess)
                            {
                                _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(Color.Red);
                            }

                            // IEEE templates show the value multiplied by 10^4, so 0.0025 is
                            // written as 25. Other templates get the value unchanged.
                            _worksheet.Cells[insertRow, col].Value = TemplatePath.Contains("IeeeTemplate") ? calculationAnalyse.AbsValueOne.Value * Math.Pow(10, 4) : calculationAnalyse.AbsValueOne.Value;
                            break;
                        case "[CalculatedAbsValueTwo]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            // A missing second value is shown as "-" and keeps the default font
                            // colour.
                            if (calculationAnalyse.AbsValueTwo != null)
                            {
                                if (calculationAnalyse.AbsValueTwo.Excess)
                                {
                                    _worksheet.Cells[insertRow, col].Style.Font.Color.SetColor(Color.Red);
                                }

                                _worksheet.Cells[insertRow, col].Value = TemplatePath.Contains("IeeeTemplate") ? calculationAnalyse.AbsValueTwo.Value * Math.Pow(10, 4) : calculationAnalyse.AbsValueTwo.Value;
                            }
                            else
                            {
                                _worksheet.Cells[insertRow, col].Value = "-";
                            }

                            break;
                        case "[CalculatedLimitValue]":
                            // IEEE templates show no limit value.
                            _worksheet.Cells[insertRow, col].Value = TemplatePath.Contains("IeeeTemplate") ? "-" : calculationAnalyse.AbsValueOne.LimitValue;
                            break;
                        case "[CalculatedRelativeConcentration]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            // NaN or infinite results, for example from a division by zero in the
                            // calculation, are written as 0, before any IEEE scaling.
                            var relativeValue = double.IsNaN(calculationAnalyse.RelativeValue) || double.IsInfinity(calculationAnalyse.RelativeValue) ? 0 : calculationAnalyse.RelativeValue;
                            _worksheet.Cells[insertRow, col].Value = TemplatePath.Contains("IeeeTemplate") ? relativeValue * Math.Pow(10, 4) : relativeValue;
                            break;
                        case "[CalculatedCharacteristic]":
                            _worksheet.Cells[insertRow, col].Value = calculationAnalyse.Characteristic.Value;
                            break;
                        case "[CalculatedAbsSpeed]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            var absSpeed = double.IsNaN(calculationAnalyse.AbsSpeed) || double.IsInfinity(calculationAnalyse.AbsSpeed) ? 0 : calculationAnalyse.AbsSpeed;
                            _worksheet.Cells[insertRow, col].Value = TemplatePath.Contains("IeeeTemplate") ? absSpeed * Math.Pow(10, 4) : absSpeed;
                            break;
                        case "[CalculatedRelativeSpeed]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            var relativeSpeed = double.IsNaN(calculationAnalyse.RelativeSpeed) || double.IsInfinity(calculationAnalyse.RelativeSpeed) ? 0 : calculationAnalyse.RelativeSpeed;
                            _worksheet.Cells[insertRow, col].Value = TemplatePath.Contains("IeeeTemplate") ? relativeSpeed * Math.Pow(10, 4) : relativeSpeed;
                            break;
                        case "[CalculatedMinimalTime]":
                            var convertMinTime = new SysavanPlugin.Helpers.MinimalTimeConverter();
                            // IEEE templates get the raw MinimalTime. Other templates pass it
                            // through MinimalTimeConverter with ru-RU rules, and a null time is
                            // passed as the text "NaN".
                            _worksheet.Cells[insertRow, col].Value = TemplatePath.Contains("IeeeTemplate") ? calculationAnalyse.MinimalTime : convertMinTime.Convert(calculationAnalyse.MinimalTime ?? "NaN", typeof(string), null, new CultureInfo("ru-RU", true));
                            break;
                    }
                }

                insertRow++;
            }

            _worksheet.DeleteRow(startRow);
        }

        /// <summary>
        /// экспорт расчетной таблицы при работе с ионолом
        /// </summary>
        private void ExportCalculatedAnalyseOnlyIonol()
        {
            // Single-row version of ExportCalculatedAnalyseTable. It uses the same "[Calculated"
            // template row but exports only the ionol entry, with no IEEE scaling and no red
            // marking.
            var templateTag = GetAddressByTag(_worksheet, "[Calculated");
            if (string.IsNullOrEmpty(templateTag))
            {
                return;
            }

            // Stays a blank object when no calculated row carries the ionol name, so the row is
            // then filled from that blank object.
            var calcAnalyseIonol = new CalculationAnalyse();

            var templateTagExcelAddress = new ExcelAddressBase(templateTag);
            var startRow = templateTagExcelAddress.Start.Row;
            var insertRow = startRow + 1;

            if (CalculationAnalyses == null)
            {
                return;
            }

            // If several entries carry the ionol name, the last one wins.
            foreach (var calculationAnalyse in CalculationAnalyses.Where(calculationAnalyse => calculationAnalyse.Name.Equals(Properties.Resources.ReportControl_Ionol)))
            {
                calcAnalyseIonol = calculationAnalyse;
            }

            // Exactly one row is inserted, regardless of how many calculated entries exist.
            _worksheet.InsertRow(insertRow, 1);
            for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
            {
                if (_worksheet.Cells[startRow, col].Value == null)
                {
                    continue;
                }

                _worksheet.Cells[insertRow, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                var tag = _worksheet.Cells[startRow, col].Value.ToString();
                switch (tag)
                {
                    case "[CalculatedName]":
                        _worksheet.Cells[insertRow, col].Value = calcAnalyseIonol.Name;
                        break;
                    case "[CalculatedAbsValueOne]":
                        _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                        _worksheet.Cells[insertRow, col].Value = calcAnalyseIonol.AbsValueOne.Value;
                        break;
                    case "[CalculatedAbsValueTwo]":
                        _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                        if (calcAnalyseIonol.AbsValueTwo != null)
                        {
                            _worksheet.Cells[insertRow, col].Value = calcAnalyseIonol.AbsValueTwo.Value;
                        }
                        else
                        {
                            _worksheet.Cells[insertRow, col].Value = "-";
                        }

                        break;
                    case "[CalculatedLimitValue]":
                        _worksheet.Cells[insertRow, col].Value = calcAnalyseIonol.AbsValueOne.LimitValue;
                        break;
                    case "[CalculatedRelativeConcentration]":
                        _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                        var relativeValue = double.IsNaN(calcAnalyseIonol.RelativeValue) || double.IsInfinity(calcAnalyseIonol.RelativeValue) ? 0 : calcAnalyseIonol.RelativeValue;
                        _worksheet.Cells[insertRow, col].Value = relativeValue;
                        break;
                    case "[CalculatedCharacteristic]":
                        _worksheet.Cells[insertRow, col].Value = calcAnalyseIonol.Characteristic.Value;
                        break;
                    case "[CalculatedAbsSpeed]":
                        _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                        var absSpeed = double.IsNaN(calcAnalyseIonol.AbsSpeed) || double.IsInfinity(calcAnalyseIonol.AbsSpeed) ? 0 : calcAnalyseIonol.AbsSpeed;
                        _worksheet.Cells[insertRow, col].Value = absSpeed;
                        break;
                    case "[CalculatedRelativeSpeed]":
                        _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                        var relativeSpeed = double.IsNaN(calcAnalyseIonol.RelativeSpeed) || double.IsInfinity(calcAnalyseIonol.RelativeSpeed) ? 0 : calcAnalyseIonol.RelativeSpeed;
                        _worksheet.Cells[insertRow, col].Value = relativeSpeed;
                        break;
                    case "[CalculatedMinimalTime]":
                        var convertMinTime = new SysavanPlugin.Helpers.MinimalTimeConverter();
                        // The converter input is chosen only by _isUnderIonol, which
                        // ReplaceConclusionForIonol set earlier in this export; the measured
                        // minimal time is not used here.
                        _worksheet.Cells[insertRow, col].Value = convertMinTime.Convert(_isUnderIonol ? 0 : 6, typeof(string), null, new CultureInfo("ru-RU", true));
                        break;
                }
            }

            _worksheet.DeleteRow(startRow);
        }

        /// <summary>
        /// экспорт таблицы с анализами
        /// </summary>
        private void ExportAllAnalysesFromEquipments()
        {
            // Same row-expansion scheme, with one row per analysis in Analyses and the template
            // row marked by "[AnalysesTable".
            var templateTag = GetAddressByTag(_worksheet, "[AnalysesTable");
            if (string.IsNullOrEmpty(templateTag))
            {
                return;
            }

            var templateTagExcelAddress = new ExcelAddressBase(templateTag);
            var startRow = templateTagExcelAddress.Start.Row;
            var insertRow = startRow + 1;

            // A null list leaves the template row in place.
            if (Analyses == null)
            {
                return;
            }

            // Every analysis in list order gets a row, the selected one included.
            foreach (var analyse in Analyses)
            {
                _worksheet.InsertRow(insertRow, 1);
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[startRow, col].Value == null)
                    {
                        continue;
                    }

                    _worksheet.Cells[insertRow, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    var tag = _worksheet.Cells[startRow, col].Value.ToString();
                    switch (tag)
                    {
                        case "[AnalysesTableAnalyseDate]":
                            // Written as dd.MM.yyyy text after a ru-RU parse, like the other date
                            // tags.
                            _worksheet.Cells[insertRow, col].Value = $"{DateTime.Parse(analyse.AnalyseDate, _ru):dd.MM.yyyy}";
                            break;
                        case "[AnalysesTableH2]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            // As in the defective-transformer table, values are parsed with ru-RU.
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.H2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableCH4]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.CH4.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableC2H2]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.C2H2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableC2H4]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.C2H4.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableC2H6]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.C2H6.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableCO]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.CO.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableCO2]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.CO2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableO2]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.O2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableN2]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.N2.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableH2O]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.H2O.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTableIonol]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            _worksheet.Cells[insertRow, col].Value = double.Parse(analyse.Ionol.MeasuredValue.Split('+')[0], _ru);
                            break;
                        case "[AnalysesTotalGas]":
                            _worksheet.Cells[insertRow, col].Style.Numberformat.Format = _numberFormat;
                            // The total covers nine gases and leaves out H2O and ionol; see
                            // GetTotalGasForAll.
                            _worksheet.Cells[insertRow, col].Value = GetTotalGasForAll(analyse);
                            break;
                    }
                }

                insertRow++;
            }

            _worksheet.DeleteRow(startRow);
        }

        /// <summary>
        /// экспорт в файл графических данных
        /// </summary>
        private void ExportGraphicalMethodData()
        {
            // The picture size in pixels passed to SetSize.
            var width = 320;
            var height = 200;
            for (var row = 1; row <= _worksheet.Dimension.End.Row; row++)
            {
                for (var col = 1; col <= _worksheet.Dimension.End.Column; col++)
                {
                    if (_worksheet.Cells[row, col].Value == null)
                    {
                        continue;
                    }

                    var tag = _worksheet.Cells[row, col].Value.ToString();
                    // Only a cell holding exactly "[GraphicalMethod]" is used as the anchor.
                    if (!tag.Equals("[GraphicalMethod]"))
                    {
                        continue;
                    }

                    // A picture is added only when the user asked for it and an image path is
                    // known.
                    if (IsUsingGraphicalConclusion && !string.IsNullOrEmpty(GraphicalImage))
                    {
                        // The bitmap is loaded from disk, handed to the sheet's drawings and then
                        // disposed.
                        var picture = Image.FromFile(GraphicalImage);
                        var excelImage = _worksheet.Drawings.AddPicture("GraphicalMethod", picture);
                        excelImage.SetSize(width, height);
                        // SetPosition takes zero-based row and column indices, hence the -1 on
                        // each, so the picture's top-left corner sits on the tag cell.
                        excelImage.SetPosition(row - 1, 0, col - 1, 0);
                        picture.Dispose();
                    }

                    // The tag text is cleared whether or not a picture was inserted.
                    _worksheet.Cells[row, col].Value = "";
                    // This leaves only the column loop, so the scan goes on with the next row.
                    break;
                }
            }
        }

        /// <summary>
        /// Добавление верхних и нижних колонтитулов в файл (картинка вначале листа, после даты)
        /// </summary>
        private void AddHeaderFouterInWorksheet()
        {
            // Uses the fixed file logoImg.png from the template folder rather than LogoPath.
            var img = Image.FromFile(Path.Combine(GetTemplateFolderPath(), "logoImg.png"));
            var header = _worksheet.HeaderFooter.OddHeader;
            header.RightAlignedText = RightHeaderText;
            header.InsertPicture(img, PictureAlignment.Left);

            var footer = _worksheet.HeaderFooter.OddFooter;
            // &P and &N are the Excel header/footer codes for the current page and the total page
            // count.
            footer.RightAlignedText = $"стр.{"&P"} из {"&N"}";
            // In Excel header/footer codes, &8 sets 8-point text and &"Calibri,Italic" sets the
            // font and style of the text that follows.
            footer.LeftAlignedText = @"&8&""Calibri,Italic""Приложение: Отчет анализа.";
            img.Dispose();
        }

        /// <summary>
        /// Добавление верхних и нижних колонтитулов в файл
        /// </summary>
        private void AddHeaderFooter()
        {
            // The largest combined length allowed for the two text sections used next to the logo.
            var excessMessgeLimit = 210;
            var headerText = 0;
            // The "-" stands in for an empty path because FileInfo throws on an empty string. When
            // no file exists at LogoPath, image is null and only texts are set.
            var image = new FileInfo(string.IsNullOrEmpty(LogoPath) ? "-" : LogoPath).Exists ? Image.FromFile(LogoPath) : null;
            var header = _worksheet.HeaderFooter.OddHeader;

            // The logo's position decides which two of the three header sections carry text; the
            // section that holds the picture gets no text.
            switch (ImageHeaderFooterLocation)
            {
                case HeaderFooterLocation.LEFT:
                    {
                        // With the logo on the left, the right and centre texts are measured: 150
                        // + 70 = 220 is at least 210, so the message shows 220 and the method
                        // returns without setting the header or the page footer.
                        headerText = RightHeaderText.Length + CenterHeaderText.Length;
                        if (headerText >= excessMessgeLimit)
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.Msg_ExcessLimitFooterMsg + headerText, Properties.Resources.Msg_ExcessLimitHeaderFooter, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        // The prefix sets 8-point Calibri Regular for the section text.
                        header.RightAlignedText = $"&8&\"Calibri,Regular\"{RightHeaderText}";
                        header.CenteredText = $"&8&\"Calibri,Regular\"{CenterHeaderText}";
                        if (image != null)
                        {
                            header.InsertPicture(image, PictureAlignment.Left);
                        }

                        break;
                    }

                case HeaderFooterLocation.CENTER:
                    {
                        // With the logo in the centre, the right and left texts are measured
                        // against the same limit.
                        headerText = RightHeaderText.Length + LeftHeaderText.Length;
                        if (headerText >= excessMessgeLimit)
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.Msg_ExcessLimitFooterMsg + headerText, Properties.Resources.Msg_ExcessLimitHeaderFooter, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        header.RightAlignedText = $"&8&\"Calibri,Regular\"{RightHeaderText}";
                        header.LeftAlignedText = $"&8&\"Calibri,Regular\"{LeftHeaderText}";
                        if (image != null)
                        {
                            header.InsertPicture(image, PictureAlignment.Centered);
                        }

                        break;
                    }

                case HeaderFooterLocation.RIGHT:
                    {
                        // With the logo on the right, the centre and left texts are measured
                        // against the same limit.
                        headerText = CenterHeaderText.Length + LeftHeaderText.Length;
                        if (headerText >= excessMessgeLimit)
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.Msg_ExcessLimitFooterMsg + headerText, Properties.Resources.Msg_ExcessLimitHeaderFooter, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        header.LeftAlignedText = $"&8&\"Calibri,Regular\"{LeftHeaderText}";
                        header.CenteredText = $"&8&\"Calibri,Regular\"{CenterHeaderText}";
                        if (image != null)
                        {
                            header.InsertPicture(image, PictureAlignment.Right);
                        }

                        break;
                    }
            }

            // The resource text is a format string; the Excel codes &P (current page) and &N (page
            // count) go into its two placeholders.
            _worksheet.HeaderFooter.OddFooter.RightAlignedText = string.Format(Properties.Resources.ReportControl_HeaderFooter_Pages, "&P", "&N");
            if (image != null)
            {
                image.Dispose();
            }
        }

        /// <summary>
        /// Обработчик события нажатия кнопки выбора изображения для колонтитулов
        /// </summary>
        /// <param name="sender">
        /// Данные об отправителе
        /// </param>
        /// <param name="e">
        /// Данные от кнопки выбора изображения
        /// </param>
        private void OpenImageForLogo(object sender, RoutedEventArgs e)
        {
            // The dialog starts in the template folder and offers common image types, with an "All
            // files" option.
            var opnFile = new OpenFileDialog { InitialDirectory = GetTemplateFolderPath(), Filter = @"Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG|All files (*.*)|*.*" };
            if (opnFile.ShowDialog() == false)
            {
                return;
            }

            // Assigning through the property saves the path to the application settings at once.
            LogoPath = opnFile.FileName;
        }

        #region Private Member

        /// <summary>
        /// Получение полных выходов газов
        /// </summary>
        /// <returns>
        /// Список выходов газов
        /// </returns>
        private List<double> GetTotalGas()
        {
            // Sums the first and second measured values of all calculated rows except the one
            // named "H2O" and the ionol row. Values of 10, 20, 5 and 8, 15, 5 give {35, 28}.
            double sumFirst = 0;
            double sumSecond = 0;
            foreach (var calculationAnalyse in CalculationAnalyses.Where(calculationAnalyse => !calculationAnalyse.Name.Equals("H2O") && !calculationAnalyse.Name.Equals(SysavanPlugin.Properties.Resources.Calculation_AnalysisCalculation_Ionol)))
            {
                sumFirst += calculationAnalyse.AbsValueOne.Value;
                sumSecond += calculationAnalyse.AbsValueTwo.Value;
            }

            return new List<double> { sumFirst, sumSecond };
        }

        /// <summary>
        /// Получение полных выходов газов для всех анализов
        /// </summary>
        /// <param name="analyse">
        /// Анализ
        /// </param>
        /// <returns>
        /// выход газов
        /// </returns>
        private double GetTotalGasForAll(Analyse analyse)
        {
                // This sums nine gases, H2 through N2, leaving out H2O and Ionol, and parses with
                // ru-RU. For example, nine values of 1 give 9.
                return double.Parse(analyse.H2.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.CH4.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.C2H2.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.C2H4.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.C2H6.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.CO.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.CO2.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.O2.MeasuredValue.Split('+')[0], _ru) +
                       double.Parse(analyse.N2.MeasuredValue.Split('+')[0], _ru);
        }

        /// <summary>
        /// Поиск адреса ячейки по тэгу
        /// </summary>
        /// <param name="worksheet">
        /// Лист в котором осуществляется поиск
        /// </param>
        /// <param name="tag">
        /// Тэг для поиска
        /// </param>
        /// <returns>
        /// Адрес найденной ячейки
        /// </returns>
        private static string GetAddressByTag(ExcelWorksheet worksheet, string tag)
        {
            // Scans from A1 through Dimension.Rows + 1 rows and Dimension.Columns + 1 columns, row
            // by row and left to right, and returns the address of the first string cell that
            // contains the tag as a substring, such as "B12". Non-string cells never match. An
            // empty string means the tag was not found.
            for (var row = 0; row <= worksheet.Dimension.Rows; row++)
            {
                for (var col = 0; col <= worksheet.Dimension.Columns; col++)
                {
                    var value = worksheet.Cells[row + 1, col + 1].Value as string;
                    if (value == null || !value.Contains(tag))
                    {
                        continue;
                    }

                    return worksheet.Cells[row + 1, col + 1].Address;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Получение данных для пути выходного файла
        /// </summary>
        /// <returns>
        /// Полный путь к файлу
        /// </returns>
        private string GetOutputFile()
        {
            var outputFile = OutputFile;
            // Replaces the five known placeholders with transformer and analysis data;
            // placeholders that appear several times are all replaced.
            outputFile = outputFile.Replace("%TransformerName%", SelectedTransformer.TransformerName);
            outputFile = outputFile.Replace("%Place%", SelectedTransformer.Place);
            outputFile = outputFile.Replace("%Station%", SelectedTransformer.Station);
            // The analysis date is parsed with ru-RU rules and written as dd.MM.yyyy.
            outputFile = outputFile.Replace("%AnalysisDate%", $"{DateTime.Parse(SelectedAnalyse.AnalyseDate, _ru):dd.MM.yyyy}");
            outputFile = outputFile.Replace("%User%", SelectedAnalyse.SamplingOperator);
            // Removes every character that is not a word character, whitespace, '.', '@' or '-'.
            // "T-1/A05.03.2021" becomes "T-1A05.03.2021". Because backslashes are removed too, the
            // pattern cannot point into subfolders.
            outputFile = Regex.Replace(outputFile, @"[^\w\s\.@-]", string.Empty);
            // The file always lands directly in OutputFolder with the .xlsx extension added.
            return Path.Combine(OutputFolder, outputFile + ".xlsx");
        }

        /// <summary>
        /// Получение пути к папке шаблонов
        /// </summary>
        /// <returns>
        /// путь к выбранной папке шаблонов
        /// </returns>
        private string GetTemplateFolderPath()
        {
            // The template folder is the registry "Data" path plus Templates\SysavanPlugin.
            return Path.Combine(Registr.GetRegistrValue(@"\Rennodex\Analytic30", "Data"), @"Templates\SysavanPlugin");
        }

        private string GetReportDefaultPath()
        {
            // Default output folder: the registry "Data" path plus Reports.
            return Path.Combine(Registr.GetRegistrValue(@"\Rennodex\Analytic30", "Data"), @"Reports");
        }

        private void MethodSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index, such as the initial -1, is ignored.
            if (SelectedMethod < 0)
            {
                return;
            }

            // The chosen plugin gets the shared settings and runs on the calling thread before its
            // results are copied.
            var defaultSchemeProvider = CalcMethods[SelectedMethod];
            defaultSchemeProvider.Settings = Settings;
            defaultSchemeProvider.Run();
            // Conclusion, ratios and calculated rows come from the plugin. Image and
            // GraphicalConclusion are taken from this control's own fields, and passing them
            // through the CalcPluginData setter decides IsGraphicalConclusionExist.
            CalcPluginData = new ReturnedData
            {
                Conclusion = defaultSchemeProvider.ReturnData.Conclusion,
                Attitudes = defaultSchemeProvider.ReturnData.Attitudes,
                Image = GraphicalImage,
                GraphicalConclusion = GraphicalConclusion,
                CalculatedData = defaultSchemeProvider.ReturnData.CalculatedData
            };

            var tempFolder = GetTemplateFolderPath();
            var templateFile = string.Empty;

            // Three plugin names map to the IEEE, RD and STO templates, each in a Russian or ".en"
            // variant. Any other name leaves templateFile empty, so TemplatePath becomes the
            // template folder itself.
            if (defaultSchemeProvider.PluginName.Equals(SysavanPlugin.Properties.Resources.EnergyViewModel_PluginSelectionChanged_Расчет_по_IEEE))
            {
                templateFile = _culture.Equals("rus") ? "IeeeTemplate.xlsx" : "IeeeTemplate.en.xlsx";
            }
            else if (defaultSchemeProvider.PluginName.Equals(SysavanPlugin.Properties.Resources.EnergyViewModel_GetSetupTree_РД_153_34_0_46_302_00))
            {
                templateFile = _culture.Equals("rus") ? "RdTemplate.xlsx" : "RdTemplate.en.xlsx";
            }
            else if (defaultSchemeProvider.PluginName.Equals(SysavanPlugin.Properties.Resources.EnergyViewModel_GetSetupData_СТО_34_01_23_003_2019_ПАО_Zaltalix))
            {
                templateFile = _culture.Equals("rus") ? "StoTemplate.xlsx" : "StoTemplate.en.xlsx";
            }

            // Replaces any template the user picked earlier; choosing a method always resets the
            // template.
            TemplatePath = Path.Combine(tempFolder, templateFile);
            // Enabling the export here raises the notification that the SelectedMethod setter does
            // not.
            CreateReportIsEnabled = true;
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        ///     изменение свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Оповещает об изменении свойства
        /// </summary>
        /// <param name="propertyName">имя свойства, в котором случилось изменение</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
