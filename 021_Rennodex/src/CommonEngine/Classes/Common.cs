/*
 * Keeps the application's shared static state and a set of extension helpers for chromatograms,
 * grids and strings. The shared state is the current project type, its default process list, its
 * data folder, the project object, settings and registered report templates. Setting the project
 * type through CheckLicense or SetTypeOfProject clears and refills DefProcess from the fixed
 * process arrays, makes sure the project folder exists, and then replaces Project. Chromatograms
 * are loaded through ChromatogramOpener, and SetInfo then writes number, product and project path
 * into each chromatogram's Extras, the same key-value store that the comment and selection helpers
 * use. SetupLanguage picks the culture, and it should run before LiqGasProcess is first read,
 * because that list is cached according to the culture seen on first access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Analytic3.Classes;
using Microsoft.Win32;
using CommonEngine.Properties;
using Rennodex.Analytic3.UserControls;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Converter.ChromatogramOpener;
using Rennodex.Converter.Common.CommonControls;
using Rennodex.Converter.CommonTypes;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using System.ComponentModel;

namespace Rennodex.CommonEngine.Classes
{
    using Chromatogram = Rennodex.Chromatogram.Model.Chromatogram;

    /// <summary>
    /// Static holder: every member is shared process-wide, so setting the project type or
    /// registering a template affects every later caller.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Key in a chromatogram's Extras under which GetComment and SetComment store the
        /// calculation comment as a string.
        /// </summary>
        public const string CalcComment = "CalcComment";

        /// <summary>
        /// Process identifiers. The arrays below and DefProcess list these strings for each project
        /// type, and each list ends with Report.
        /// </summary>
        public const string Gost28656 = "Rennodex.Chromatogram.GOST28656.Process";
        public const string Gost54484 = "Rennodex.Chromatogram.Gas54484GOST.Process";
        public const string Gost31369 = "Rennodex.Chromatogram.GOST31369.Process";
        public const string Gost28656_2019 = "Rennodex.Chromatogram.Gost28656_2019_Process";
        public const string Gost_10679_2019 = "Rennodex.Chromatogram.GOST_10679_2019.Process";
        public const string Gost_33012_2014 = "Rennodex.Chromatogram.GOST33012_2014_Method_B.Process";
        public const string Gost_R_52087_2018 = "Rennodex.Chromatogram.GOST_R_52087_2018.Process";
        public const string ISO_8973_1997 = "Rennodex.Chromatogram.ISO_8973_1997.Process";
        public const string ASTM = "Rennodex.Chromatogram.ASTM_D_2598_16.Process";
        public const string GasCollecting = "Rennodex.Chromatogram.GasCollecting.Process";
        public const string STB = "Rennodex.Chromatogram.STB_EN589_2008.Process";
        public const string EN_27941_1994 = "Rennodex.Chromatogram.En27941_1994.Process";
        public const string Report = "Rennodex.Chromatogram.SmartReport.Process";
        
        /// <summary>
        /// Process identifiers for the distillation, DHA-style and checkup project types, combined
        /// with Report in the static arrays below.
        /// </summary>
        public const string Distilation = "Rennodex.Chromatogram.Distillation.Process";
        public const string Quantitation = "Rennodex.Chromatogram.Quantitation.Process";
        public const string DHA = "Rennodex.Chromatogram.DHA.Process";
        public const string Checkup = "Rennodex.Chromatogram.Checkup.Process";
        
        /// <summary>
        /// Machine-wide application data folder, read fresh on each access. HelpFolder and the
        /// project paths are built under it.
        /// </summary>
        public static string RootFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }

        /// <summary>
        /// Relative help location. HelpFolder joins it to RootFolder with Path.Combine, so it must
        /// stay relative or Combine would discard RootFolder.
        /// </summary>
        public const string HelpDir = @"Rennodex\Browser\docs\extension";
        public static string HelpFolder { get { return Path.Combine(RootFolder, HelpDir); } }

        /// <summary>
        /// Backing field for ProjectPath, written only by SetProjectPath. It stays null until a
        /// project type with a known case has been set.
        /// </summary>
        private static string _path;
        public static string ProjectPath { get { return _path; } }
        /// <summary>
        /// Lazily built cache for LiqGasProcess. Once filled it is never rebuilt, even if the
        /// culture changes later.
        /// </summary>
        private static string[] _liqGasProcess;
        /// <summary>
        /// Process list for liquid gas projects. Its content depends on the thread culture at the
        /// first read.
        /// </summary>
        public static string[] LiqGasProcess
        {
            get
            {
                // The first read fixes the list: under exactly en-US it holds only three entries
                // (ASTM, EN_27941_1994, Report), and under any other culture it holds the full
                // list. For that reason SetupLanguage must run before TypeOfProject is first set
                // to LiquidGas2.
                return _liqGasProcess ?? (_liqGasProcess = Equals(Thread.CurrentThread.CurrentCulture, CultureInfo.GetCultureInfo("en-US"))
                    ? new[]
                {
                    ASTM,
                    EN_27941_1994,
                    Report
                }
                    : new[]
                {
                    Gost54484,
                    Gost28656,
                    Gost28656_2019,
                    Gost31369,
                    STB,
                    ISO_8973_1997,
                    ASTM,
                    EN_27941_1994,
                    Gost_33012_2014,
                    Gost_R_52087_2018,
                    GasCollecting,
                    Report
                });
            }
        }
        /// <summary>
        /// Default processes for both distillation project types.
        /// </summary>
        public static readonly string[] DistilationProcess = new string[]
        {
            Distilation,
            Report
        };
        /// <summary>
        /// Default processes for DHA projects. The TypeOfProject setter also uses this array for
        /// Gasoline.
        /// </summary>
        public static readonly string[] DHAProcess = new string[]
        {
            DHA,
            Report
        };
        public static readonly string[] CheckupProcess = new string[]
        {
            Checkup,
            Report
        };
        /// <summary>
        /// Backing field for TypeOfProject. Its default enum value is whatever the first member is
        /// until CheckLicense or SetTypeOfProject assigns it.
        /// </summary>
        private static TypeOfProject _typeOfProject;
        /// <summary>
        /// Shared registry of report templates, filled by RegisterTemplate and copied out by
        /// RegisterTemplates. The first template registered under a name wins.
        /// </summary>
        private static readonly List<ReportTemplate> ReportTemplates = new List<ReportTemplate>();

        /// <summary>
        /// Used as the owner window of the licence message box in CheckLicense. It can be null if
        /// never assigned, in which case the box has no owner.
        /// </summary>
        public static MainWindow MainMindow { get; set; }

        /// <summary>
        /// Replaced with a fresh ProjectEx each time the project type is set. The project path is
        /// already set up before the replacement happens.
        /// </summary>
        public static ProjectEx Project { get; private set; }
        public static CommonSettings Settings { get; private set; }
        public static List<string> DefProcess { get; private set; }

        /// <summary>
        /// Creates Settings and DefProcess before any static member is used, so the TypeOfProject
        /// setter can call DefProcess.Clear without a null check.
        /// </summary>
        static Common()
        {
            Settings = new CommonSettings();
            DefProcess = new List<string>();
        }

        /// <summary>
        /// The private setter does more than store the value: it rebuilds DefProcess and sets and
        /// creates the project folder that matches the type.
        /// </summary>
        public static TypeOfProject TypeOfProject
        {
            get { return _typeOfProject; }
            private set
            {
                _typeOfProject = value;
                // Clearing comes first, so switching type replaces the process list instead of
                // appending to the old one. An unknown type therefore leaves DefProcess empty.
                DefProcess.Clear();
                switch (_typeOfProject)
                {
                    // Liquid gas uses a fixed folder name. The other cases use the enum name, e.g.
                    // DHA gives a folder named DHA under the vendor folder in common application
                    // data.
                    case TypeOfProject.LiquidGas2:
                        AddToDefProcess(LiqGasProcess);
                        SetProjectPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                       @"\Rennodex\LiquefiedGas");
                        break;
                    case TypeOfProject.Distilation:
                    case TypeOfProject.Distillation7169:
                        AddToDefProcess(DistilationProcess);
                        SetProjectPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                       @"\Rennodex\" + _typeOfProject);
                        break;
                    case TypeOfProject.DHA:
                        AddToDefProcess(DHAProcess);
                        SetProjectPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                       @"\Rennodex\" + _typeOfProject);
                        break;
                    // Gasoline shares DHAProcess but gets its own folder named after the Gasoline
                    // enum value.
                    case TypeOfProject.Gasoline:
                        AddToDefProcess(DHAProcess);
                        SetProjectPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                       @"\Rennodex\" + _typeOfProject);
                        break;
                    case TypeOfProject.Checkup:
                        AddToDefProcess(CheckupProcess);
                        SetProjectPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                       @"\Rennodex\" + _typeOfProject);
                        break;
                    // For None or any other unlisted value, DefProcess stays empty and _path keeps
                    // its previous value.
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Folder of report templates for the current project type, created on demand. Each read
        /// checks for the directory and creates it if it is missing.
        /// </summary>
        public static string TemplatesFolder
        {
            get
            {
                var path = Path.Combine(Analytic3DataPath.Templates, TypeOfProject.ToString());
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Rebuilds the same path as the one checked above, e.g. Templates\DHA for a DHA
                // project.
                return Path.Combine(Analytic3DataPath.Templates, TypeOfProject.ToString());
            }
        }

        /// <summary>
        /// Full path of the PDF manual for the current project type. Checkup, None and any other
        /// unlisted type fall back to the liquid gas manual.
        /// </summary>
        [Localizable(false)]
        public static string HelpFile
        {
            get
            {
                string file;
                switch (TypeOfProject)
                {
                    case TypeOfProject.LiquidGas2:
                        file = "rus_liquidgas.pdf";
                        break;
                    case TypeOfProject.Distilation:
                    case TypeOfProject.Distillation7169:
                        file = "rus_distillation.pdf";
                        break;
                    case TypeOfProject.DHA:
                        file = "rus_dha.pdf";
                        break;
                    case TypeOfProject.Gasoline:
                        file = "rus_dha.pdf";
                        break;
                    default:
                        file = "rus_liquidgas.pdf";
                        break;
                }

                // Only a path is built here: nothing checks whether the PDF exists.
                return Path.Combine(HelpFolder, file);
            }
        }

        /// <summary>
        /// Help topic path made from the enum name, e.g. a DHA project gives "/Calculation_DHA".
        /// </summary>
        public static string BrowserHelp
        {
            get
            {
                return "/Calculation_" + TypeOfProject.ToString();
            }
        }

        /// <summary>
        /// True for the four types that use the distillation or DHA process arrays. LiquidGas2,
        /// Checkup and None give false.
        /// </summary>
        public static bool IsDistilationLikeProject
        {
            get
            {
                return TypeOfProject == TypeOfProject.Distilation 
                    || TypeOfProject == TypeOfProject.Distillation7169
                    || TypeOfProject == TypeOfProject.DHA
                    || TypeOfProject == TypeOfProject.Gasoline;
            }
        }

        /// <summary>
        /// Stores the path before trying to create it, so ProjectPath holds the new value even if
        /// creating the folder fails.
        /// </summary>
        private static void SetProjectPath([Localizable(false)] string value)
        {
            try
            {
                // Any exception from Directory.Exists or CreateDirectory (access denied, invalid
                // path) is swallowed. Callers get no signal that the folder may be missing.
                _path = value;
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// устанавливает путь к проекту
        /// </summary>
        /// <param name="type">тип проекта</param>
        /// <param name="type2">доп. проверка защиты</param>
        public static void CheckLicense(TypeOfProject type, TypeOfProject type2=TypeOfProject.None)
        {
            // Assigning through the property rebuilds DefProcess and the project folder before the
            // licence is checked.
            TypeOfProject = type;
            // None means no project type was chosen. The user is told, and the application is
            // asked to shut down with exit code 3.
            if (TypeOfProject == TypeOfProject.None)
            {
                MessageBox.Show(MainMindow, Resources.Common_CheckLicense_, Resources.Common_CheckLicense_Внимание,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                // Shutdown only requests termination. This method still goes on to create a new
                // ProjectEx below.
                Application.Current.Shutdown(3);
            }
            else
            {
                // The optional second type is passed to the licence check as a one-item product
                // list. When it is None, null is passed instead.
                List<String> products = null;
                if (type2 != TypeOfProject.None)
                {
                    products = new List<string>(){type2.ToString()};
                }
                // Compared with false explicitly. A failed check requests shutdown with exit code
                // 2, and a passed check lets the method continue.
                if (AboutDialog.Check(TypeOfProject.ToString(), products) == false)
                {
                    Application.Current.Shutdown(2);
                }
            }
            // Created on every path, including after a shutdown request.
            Project = new ProjectEx();
        }
    
        /// <summary>
        /// Устанавливает путь к проекту без проверки лицензии
        /// </summary>
        /// <param name="type">тип проекта</param>
        public static void SetTypeOfProject(TypeOfProject type)
        {
            // Same effect as CheckLicense (process list, folder, fresh Project) but with no
            // licence dialog or shutdown.
            TypeOfProject = type;
            Project = new ProjectEx();
        }

        /// <summary>
        /// добавляет процессы
        /// </summary>
        /// <param name="process">процессы</param>
        public static void AddToDefProcess(IEnumerable<string> process)
        {
            // Appends without checking for duplicates. Calling it again with the same list doubles
            // the entries, and only the TypeOfProject setter clears DefProcess.
            foreach (var p in process)
            {
                DefProcess.Add(p);
            }
        }

        /// <summary>
        /// загрузка всех внешних хроматограмм 
        /// </summary>
        /// <param name="chromatogramInfo">главная хроматограмма</param>
        /// <param name="progressEventHandler">обработчик событий прогресса</param>
        /// <returns></returns>
        public static IList<ChromatogramPackage> LoadSupportChrom(Analytic20ChromatogramInfo chromatogramInfo,
            ProgressEventHandler progressEventHandler)
        {
            // Returns null, not an empty list, when there are no support injections, so callers
            // must handle null. SupportInjection itself must not be null.
            if (!chromatogramInfo.SupportInjection.Any())
            {
                return null;
            }
            // Loads every support injection of the project in one call, with progress reported
            // through the given handler.
            return
                ChromatogramOpener.GetChromatograms<ChromatogramPackage>(chromatogramInfo.ProjectPath,
                    chromatogramInfo.SupportInjection.ToList(), false, false, progressEventHandler);
        }

        /// <summary>
        /// Выбор в секции хроматограммы
        /// </summary>
        /// <param name="chromatogramsSelector">выбор хроматограмм</param>
        /// <param name="chromatogramInfo">доп. свойства хроматограммы</param>
        /// <param name="onlyProject">обновить только проект</param>
        /// <returns></returns>
        public static bool Select(this ChromatogramsSelector chromatogramsSelector, 
            Analytic20ChromatogramInfo chromatogramInfo, bool onlyProject=false)
        {
            // Returns false when either argument is null or the project path is empty, without
            // touching the selector.
            if (chromatogramsSelector.IsNull() || chromatogramInfo.IsNull())
            {
                return false;
            }

            if (string.IsNullOrEmpty(chromatogramInfo.ProjectPath))
            {
                return false;
            }

            // The project path is set before the early return, so onlyProject=true or a missing
            // chromatogram still switches the selector to the project.
            chromatogramsSelector.ProjectPath = chromatogramInfo.ProjectPath;
            // The non-short-circuit | evaluates both operands. The result is the same as with ||,
            // since both are plain bool reads.
            if (!chromatogramInfo.HaveChromatogram | onlyProject)
            {
                return true;
            }

            // Selects the main and every additional injection by their identifiers, all in one
            // call.
            chromatogramsSelector.SelectChromatogramsByPath(chromatogramInfo.AllInjections.ToArray());

            return true;
        }

        /// <summary>
        /// Загрузка хроматограммы
        /// </summary>
        /// <param name="chromatogramInfo">хроматограмма</param>
        /// <param name="needCashe">необходимость кеширования</param>
        /// <returns></returns>
        public static ChromatogramPackage LoadChrom(Analytic20ChromatogramInfo chromatogramInfo, bool needCashe = true)
        {
            ChromatogramPackage result;
            // Loads the single injection and takes the first package. FirstOrDefault gives null if
            // nothing was returned.
            result = ChromatogramOpener.GetChromatograms<ChromatogramPackage>(chromatogramInfo.ProjectPath,
                new List<string> { chromatogramInfo.InjectionId }, needCashe).FirstOrDefault();
            // Passing a null result is fine, because SetInfo returns early on null. A non-null
            // package gets number, product and project extras on each chromatogram.
            SetInfo(result, chromatogramInfo.ProjectPath);
            return result;
        }
        
        /// <summary>
        /// Загрузка наименования каналов
        /// </summary>
        /// <param name="chromatogramInfo">хроматограмма</param>
        /// <returns></returns>
        public static List<string> LoadChannelsName(Analytic20ChromatogramInfo chromatogramInfo)
        {
            try
            {
                // Any failure while reading channel names gives an empty list instead of an
                // exception, so callers cannot tell an error from a chromatogram without channels.
                return ChromatogramOpener.GetChannelsNames(chromatogramInfo.ProjectPath, chromatogramInfo.InjectionId)
                    .ToList();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Reads a package from a file. Deserialization failures are turned into a placeholder
        /// package instead of being rethrown.
        /// </summary>
        public static ChromatogramPackage LoadAnalytic3Chrom(String fileName)
        {
            try
            {
                return ChromatogramPackageSerializer.Deserialize(fileName);
            }
            catch (Exception)
            {
                // The nested initializer fills the Chromatogram and Sample objects that already
                // exist on a new package, so both must be created by the constructors. The
                // placeholder is marked rejected, uses MaxValue for pressure and temperature, and
                // uses a load-error text for its name fields.
                var result = new ChromatogramPackage
                    {
                        Chromatogram =
                            {
                                Sample = { Name = "Ошибка загрузки" },
                                User = "Ошибка загрузки",
                                AnalyseDate = default(DateTime),
                                 
                                IsReject = true,
                                AmbientPressure = double.MaxValue,
                                AmbientTemperature = double.MaxValue
                            }
                    };
                // These are set after the initializer on the same objects. Their effect is the
                // same as setting them inside it.
                result.Chromatogram.Sample.SamplingDate = default(DateTime);
                result.Chromatogram.Sample.SamplingPlace= "Ошибка загрузки";
                result.Chromatogram.Name= "Ошибка загрузки";
                return result;
            }
        }

        /// <summary>
        /// Passes the string through only when it equals one of the two accepted names exactly
        /// (case-sensitive). Anything else, including null, gives null.
        /// </summary>
        public static string GetValidTypeOfProject(this string value)
        {
            if (value == "Analytic25"
                || value == "Analytic30")
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// конвертирует массив в строку типа 1;2;3
        /// </summary>
        /// <param name="source">массив</param>
        /// <returns>строка</returns>
        [Localizable(false)]
        public static string ToStringValue(this int[] source)
        {
            if (source == null)
            {
                return string.Empty;
            }
            // Joins each value followed by ';', e.g. {1,2,3} becomes "1;2;3;". An empty array
            // gives "".
            string s = source.Aggregate("", (current, value) => current + (value + ";"));
            if (s.Length == 0)
            {
                return s;
            }
            // Drops the trailing separator, so {1,2,3} gives "1;2;3". Null and empty input both
            // give an empty string, and ToIntArray turns that back into null.
            return s.Substring(0, s.Length - 1);
        }

        /// <summary>
        /// конвертирует строку типа 1;2,3 в массив
        /// </summary>
        /// <param name="source">строка</param>
        /// <returns>массив</returns>
        public static int[] ToIntArray(this string source)
        {
            // Null or empty input gives null, not an empty array.
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }
            // Splits only on ';', and every piece becomes one element, including empty pieces from
            // doubled or trailing separators.
            List<string> list = source.Split(new char[] { ';' }).ToList();
            var result = new int[list.Count];
            int i = 0;
            foreach (var s in list)
            {
                int value;
                // Any piece that does not parse becomes 0, e.g. "1;x;3" gives {1,0,3} and "1;"
                // gives {1,0}. A piece like "2,3" is not split on the comma and also becomes 0.
                if (!int.TryParse(s, out value))
                {
                    value = 0;
                }
                result[i++] = value;
            }
            return result;
        }

        /// <summary>
        /// конвертирует в целое
        /// </summary>
        /// <param name="source">источник</param>
        /// <returns>целое</returns>
        public static int ToInt(this ListSortDirection? source)
        {
            // Encodes a grid column's sort state for storage: null becomes 0, Ascending becomes 1
            // and Descending becomes -1.
            if (source == null)
            {
                return 0;
            }
            return source == ListSortDirection.Ascending ? 1 : -1;
        }

        /// <summary>
        /// конвертирует в ListSortDirection?
        /// </summary>
        /// <param name="source">источник</param>
        /// <returns>ListSortDirection?</returns>
        public static ListSortDirection? ToSortDirection(this int source)
        {
            // Inverse of ToInt, but tolerant: any positive value means Ascending and any negative
            // value means Descending, e.g. 5 gives Ascending and -2 gives Descending.
            return source == 0 ? null : new Nullable<ListSortDirection>((source > 0) ? ListSortDirection.Ascending : ListSortDirection.Descending);
        }

        /// <summary>
        /// сортирует таблицу по сортирующей колонке
        /// </summary>
        /// <param name="dataGrid">таблица</param>
        /// <param name="columns">сортирующие колонки</param>
        public static void Sort(this DataGrid dataGrid, int[] columns)
        {
            // Applies a sort state saved by GetSortColumns. A null array clears all column arrows
            // instead.
            if (dataGrid == null)
            {
                return;
            }
            if (columns == null)
            {
                foreach (DataGridColumn col in dataGrid.Columns)
                {
                    col.SortDirection = null;
                }
            }
            else
            {
                // A saved state for a different number of columns is ignored completely: no arrows
                // change and the view is not refreshed.
                if (columns.Length != dataGrid.Columns.Count)
                {
                    return;
                }
                int i = 0;
                foreach (DataGridColumn col in dataGrid.Columns)
                {
                    // Values are matched to columns by position, so the column order at save time
                    // must equal the current order.
                    col.SortDirection = columns[i++].ToSortDirection();
                }
            }
            // The default view of ItemsSource performs the actual ordering. Without an ItemsSource
            // there is nothing to sort.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
            if (dataView == null)
            {
                return;
            }
            // Only the first column that has a direction becomes a SortDescription. Later columns
            // with a direction show their arrow but do not affect the order.
            DataGridColumn column = dataGrid.Columns.Where(clmn => clmn.SortDirection.HasValue)
                .FirstOrDefault();
            if (column != null)
            {
                // The description is added to whatever SortDescriptions the view already contains.
                dataView.SortDescriptions.Add(new SortDescription(column.SortMemberPath, column.SortDirection.GetValueOrDefault()));
            }
            // Refresh re-evaluates the view so the new order shows at once.
            dataView.Refresh();
        }

        /// <summary>
        /// информация о сортировке таблицы
        /// </summary>
        /// <param name="dataGrid">таблица</param>
        /// <returns>информация о сортировке</returns>
        public static int[] GetSortColumns(this DataGrid dataGrid)
        {
            if (dataGrid == null)
            {
                return null;
            }
            // One entry per column, in column order, using the ToInt encoding. This is the array
            // shape that Sort expects back.
            var result = new int[dataGrid.Columns.Count];
            int i = 0;
            foreach (DataGridColumn col in dataGrid.Columns)
            {
                result[i++] = col.SortDirection.ToInt();
            }
            return result;
        }

        /// <summary>
        /// проверка символа на недопустимый
        /// </summary>
        /// <param name="chr">символ</param>
        /// <returns></returns>
        private static bool IsInvalidFileNameChar(this char chr)
        {
            // Fetches the invalid-character set from Path on every call, i.e. once per character
            // checked by MakeFileNameValid.
            return Path.GetInvalidFileNameChars().Any(val => chr == val);
        }

        /// <summary>
        /// преобразует строку в валидное имя файла
        /// </summary>
        /// <param name="fileName">имя файла</param>
        /// <returns>валидное имя файла</returns>
        [Localizable(false)]
        public static string MakeFileNameValid(this string fileName)
        {
            // Null or empty input gives a fixed fallback name, so the result is never empty.
            if (string.IsNullOrEmpty(fileName))
            {
                return "Mulder";
            }
            var result = string.Empty;
            for (int i = 0; i < fileName.Length; i++)
            {
                // Each invalid character is replaced by '-', e.g. "a/b:c" becomes "a-b-c". The
                // length is kept, and valid characters are copied as they are.
                if (IsInvalidFileNameChar(fileName[i]))
                {
                    result += "-";
                }
                else
                {
                    result += fileName[i].ToString();
                }
            }
            return result;
        } 

        /// <summary>
        /// проверка на NULL
        /// </summary>
        /// <param name="value">объект</param>
        /// <returns>is NULL</returns>
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        /// <summary>
        /// проверка на NOT NULL
        /// </summary>
        /// <param name="value">объект</param>
        /// <returns>is NOT NULL</returns>
        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        /// <summary>
        /// определяет расчётную группу
        /// </summary>
        /// <param name="chromatogram">хроматограмма</param>
        /// <returns>расчётная группа</returns>
        public static string CalGroup(this ChromatogramBase chromatogram)
        {
            // Null chromatogram, or Passport.Specific not being a PassportSpecificBase (the
            // as-cast gives null), both give null.
            if (chromatogram.IsNull())
            {
                return null;
            }

            // Passport itself is read without a null check, so a chromatogram without a passport
            // would throw here.
            var passportSpecific = chromatogram.Passport.Specific as PassportSpecificBase;
            if (passportSpecific.IsNull())
            {
                return null;
            }
            return passportSpecific.CalGroup;
        }

        /// <summary>
        /// определяет меньше ли текущий объект передаваемого
        /// </summary>
        /// <param name="chromatogram">текущий объект</param>
        /// <param name="value">объект</param>
        /// <returns>меньше ли текущий объект передаваемого</returns>
        public static bool IsSmaller(this ChromatogramBase chromatogram, ChromatogramBase value)
        {
            if (chromatogram.IsNull() || value.IsNull())
            {
                return false;
            }

            // Orders by Passport.Number first and uses SubNumber only as a tie-breaker. Equal
            // number and subnumber gives false.
            if (chromatogram.Passport.Number > value.Passport.Number)
            {
                return false;
            }

            if (chromatogram.Passport.Number < value.Passport.Number)
            {
                return true;
            }

            // e.g. 7.1 versus 7.2 gives true, and 7.2 versus 7.2 gives false.
            return (chromatogram.Passport.SubNumber < value.Passport.SubNumber);
        }

        /// <summary>
        /// определяет калибровочные хроматограммы для контрольной
        /// </summary>
        /// <param name="chromatogram">текущий объект</param>
        /// <returns>"Пустая хроматограмма" + калибровочные хроматограммы</returns>
        public static IEnumerable<ChromatogramBase> CalibrationChromatograms(this ChromatogramBase chromatogram)
        {
            if (chromatogram.IsNull())
            {
                return null;
            }
            // Non-control chromatograms get a copy of their calibration list unchanged.
            if (chromatogram.Passport.Purpose != Purpose.ControlCalibration)
            {
                // ToList copies the list, so callers can change the result without touching the
                // chromatogram's own collection.
                return chromatogram.CalibrationChromatograms.ToList();
            }
            var list = new List<ChromatogramBase>();
            var add = true;
            // For a control calibration, the chromatogram itself is inserted once, before the
            // first calibration it is smaller than. This keeps the result ordered if the input is
            // ordered.
            foreach (var calibrationChromatogram in chromatogram.CalibrationChromatograms)
            {
                // e.g. calibrations numbered 3, 5, 8 and a control numbered 6: 6<3 and 6<5 are
                // false, and 6<8 is true, so the result is 3, 5, 6, 8.
                if (add && chromatogram.IsSmaller(calibrationChromatogram))
                {
                    list.Add(chromatogram);
                    add = false;
                }
                list.Add(calibrationChromatogram);
            }
            // If the control is not smaller than any calibration, or there are none, it goes at
            // the end.
            if (add)
            {
                list.Add(chromatogram);
            }
            return list;
        }

        /// <summary>
        /// возвращает доп. информацию
        /// </summary>
        /// <param name="extras">расширения</param>
        /// <param name="key">ключ</param>
        /// <returns>значение из расширения</returns>
        public static object GetExtraValue(this Extras extras, string key)
        {
            // Null Extras gives null. A missing key is detected by the indexer returning null.
            if (extras.IsNull())
            {
                return null;
            }
            // Both a missing entry and an entry whose Value is null give null, so callers cannot
            // tell them apart.
            if (extras[key].IsNotNull())
            {
                return extras[key].Value;
            }
            return null;
        }
        
        /// <summary>
        /// записывает доп. информацию
        /// </summary>
        /// <param name="extras">расширения</param>
        /// <param name="key">ключ</param>
        /// <param name="value">значение</param>
        [Localizable(false)]
        public static void SetExtra(this Extras extras, string key, object value)
        {
            if (extras.IsNull())
            {
                return;
            }
            // Creates the entry on first write, so SetExtra both inserts and updates. Null Extras
            // makes the call a no-op.
            if (extras[key].IsNull())
            {
                extras.Add(new Extra() { Key = key });
            }
            // Looks the key up again through the indexer, which now finds either the existing
            // entry or the one just added.
            extras[key].Value = value;
        }

        /// <summary>
        /// возвращает комментарии к расчёту для пакета данных хроматограммы
        /// </summary>
        /// <param name="chromatogramPackage">пакет данных хроматограммы</param>
        /// <returns>комментарий</returns>
        public static string GetComment(this ChromatogramPackage chromatogramPackage)
        {
            if (chromatogramPackage.IsNull())
            {
                return null;
            }

            return GetComment(chromatogramPackage.Chromatogram);
        }

        /// <summary>
        /// возвращает комментарии к расчёту для хроматограммы
        /// </summary>
        /// <param name="chromatogram">хроматограмма</param>
        /// <returns>комментарий</returns>
        public static string GetComment(this Chromatogram chromatogram)
        {
            if (chromatogram.IsNull())
            {
                return null;
            }

            // The as-cast gives null if the stored value is not a string.
            return chromatogram.Extras.GetExtraValue(CalcComment) as string;
        }

        /// <summary>
        /// записывает комментарии к расчёту в пакет данных хроматограммы
        /// </summary>
        /// <param name="chromatogramPackage">пакет данных хроматограммы</param>
        /// <param name="comment">комментарий</param>
        public static void SetComment(this ChromatogramPackage chromatogramPackage, string comment)
        {
            if (chromatogramPackage.IsNull())
            {
                return;
            }

            SetComment(chromatogramPackage.Chromatogram, comment);
        }

        /// <summary>
        /// записывает комментарии к расчёту в хроматограмму
        /// </summary>
        /// <param name="chromatogram">хроматограмма</param>
        /// <param name="comment">комментарий</param>
        public static void SetComment(this Chromatogram chromatogram, string comment)
        {
            if (chromatogram.IsNull())
            {
                return;
            }

            chromatogram.Extras.SetExtra(CalcComment, comment);
        }

        [Localizable(false)]
        public static string SubNumber(this Chromatogram chromatogram)
        {
            // Extras is read without a null check. The subnumber extra is optional.
            var extra = chromatogram.Extras["ChromatogramSubNumber"];
            if (extra == null)
            {
                return "";
            }
            // Returns a suffix for display, e.g. stored value 2 gives ".2". A missing entry gives
            // "", and an entry with a null value gives ".".
            return "." + extra.Value;
        }

        /// <summary>
        /// задаёт информация из окна О программе для передачи в DLL
        /// </summary>
        /// <param name="chromatogram">хроматограмма</param>
        /// <param name="projectPath">проект</param>
        public static void SetInfo(this Chromatogram chromatogram, string projectPath)
        {
            if (chromatogram == null)
            {
                return;
            }

            // Writes the full display number, e.g. Number 12 with subnumber 2 gives "12.2", or
            // "12" when there is no subnumber.
            chromatogram.Extras.SetExtra("Number", chromatogram.Number + chromatogram.SubNumber());
            chromatogram.Extras.SetExtra("Product", AboutDialog.ProjectString);
            chromatogram.Extras.SetExtra("Project", projectPath);
        }

        /// <summary>
        /// Признак выбора хроматограммы
        /// </summary>
        /// <param name="chromatogram">хроматограмма</param>
        /// <param name="value">true - выбрана</param>
        public static void SetIsSelected(this Chromatogram chromatogram, bool value)
        {
            if (chromatogram == null)
            {
                return;
            }

            chromatogram.Extras.SetExtra("IsSelected", value);
        }

        /// <summary>
        /// задаёт информация из окна О программе для передачи в DLL
        /// </summary>
        /// <param name="chromatogramPackage">пакет данных хроматограммы</param>
        /// <param name="projectPath">проект</param>
        public static void SetInfo(this ChromatogramPackage chromatogramPackage, string projectPath)
        {
            if (chromatogramPackage == null)
            {
                return;
            }
            // Stamps the main chromatogram and every chromatogram in the package's collection with
            // the same project path.
            chromatogramPackage.Chromatogram.SetInfo(projectPath);
            foreach (var chromatogram in chromatogramPackage.Chromatograms)
            {
                chromatogram.SetInfo(projectPath);
            }
        }

        /// <summary>
        /// GID хроматограммы
        /// </summary>
        /// <param name="chromatogram">хроматограмма</param>
        /// <returns>GID</returns>
        [Localizable(false)]
        public static string InjectionId(this Chromatogram chromatogram)
        {
            // A missing extra and a null value both give null. Any other value is converted with
            // ToString.
            var extra = chromatogram.Extras["ChromatogramId"];
            if (extra == null)
            {
                return null;
            }
            return extra.Value == null ? null : extra.Value.ToString();
        }

        /// <summary>
        /// Установка внутренего поля-члена
        /// </summary>
        /// <param name="instance">объект-член</param>
        /// <param name="field">имя поля</param>
        /// <param name="value">значение поля</param>
        private static void SetField(object instance, string field, object value)
        {
            // Looks for a non-public instance field declared on the instance's runtime type. If no
            // such field exists, the call does nothing and reports nothing.
            FieldInfo fld = instance.GetType().GetField(field,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField | BindingFlags.ExactBinding);
            if (fld == null)
            {
                return;
            }
            fld.SetValue(instance, value);
        }

        /// <summary>
        /// выбираем язык (в т.ч. и для стороннего ПО)
        /// </summary>
        /// <param name="culture">язык</param>
        private static void SetCulture(CultureInfo culture = null)
        {
            // No argument means the current culture is re-applied to the UI culture and to the WPF
            // language.
            if (culture == null)
            {
                culture = Thread.CurrentThread.CurrentCulture;
            }
            // UI culture and formatting culture are set to the same object, so resource lookup and
            // number formatting agree.
            Thread.CurrentThread.CurrentUICulture =
                Thread.CurrentThread.CurrentCulture = culture;
            // The WPF language object for the culture's name is patched through reflection so it
            // resolves to this exact culture, including a custom NumberFormat, rather than a stock
            // culture with the same name.
            var lang = XmlLanguage.GetLanguage(culture.Name);
            SetField(lang, "_specificCulture", culture);
            SetField(lang, "_equivalentCulture", culture);
            SetField(lang, "_compatibleCulture", culture);
            // WPF throws if OverrideMetadata runs twice for the same type, so SetCulture can
            // succeed only once per process. This makes the chosen language the default for all
            // FrameworkElements.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(lang));
        }

        /// <summary>
        /// выбирает язык из реестра
        /// </summary>
        /// <returns>язык выбран</returns>
        private static bool SetupRegLanguage()
        {
            try
            {
                // GetValue returns the "unknown" default when the value name is missing, but
                // returns null when the key is missing. In that case ToString throws and the catch
                // below turns it into false.
                var val = Registry
                    .GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Rennodex\Panels",
                        "Language", "unknown")
                    .ToString().ToLower();
                // Only "eng" and "rus" (any letter case, after ToLower) select a culture. Any
                // other value falls through to false.
                if (val == "eng")
                {
                    SetCulture(CultureInfo.GetCultureInfo("en-US"));
                    return true;
                }
                if (val == "rus")
                {
                    SetCulture(CultureInfo.GetCultureInfo("ru-RU"));
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // False tells SetupLanguage to fall back to the system culture.
            return false;
        }

        /// <summary>
        /// выбор языка
        /// </summary>
        public static void SetupLanguage()
        {
            // Priority order: a command-line Rus flag, then a command-line Eng flag, then the
            // registry setting, then the current culture.
            if (CommandLine.Rus)
            {
                SetCulture(CultureInfo.GetCultureInfo("ru-RU"));
            }
            else if (CommandLine.Eng)
            {
                SetCulture(CultureInfo.GetCultureInfo("en-US"));
            }
            else
            {
                // The fallback keeps the current culture's name but replaces its NumberFormat with
                // a fresh NumberFormatInfo whose decimal separator is '.'. The other number
                // settings of that culture are lost.
                if (!SetupRegLanguage())
                {
                    SetCulture(new CultureInfo(CultureInfo.CurrentCulture.Name)
                    {
                        NumberFormat = new NumberFormatInfo { NumberDecimalSeparator = "." }
                    });
                }
            }
        }

        /// <summary>
        /// регистрирует шалоны отчётов
        /// </summary>
        /// <param name="name">имя шаблона</param>
        /// <param name="template">шаблон</param>
        /// <param name="defaultSettings">настройки по умолчанию</param>
        public static void RegisterTemplate(string name, byte[] template, string defaultSettings = null)
        {
            // Wraps the raw template bytes and optional default settings in a ReportTemplate and
            // goes through the same duplicate check as the overload below.
            RegisterTemplate(new ReportTemplate(name, template) {DefaultSettings = defaultSettings});
        }

        /// <summary>
        /// регистрирует шаблон отчёта
        /// </summary>
        /// <param name="reportTemplate">шаблон</param>
        public static void RegisterTemplate(ReportTemplate reportTemplate)
        {
            // Names are compared exactly. A second template with an existing name is silently
            // ignored, so the first registration wins.
            if (ReportTemplates.FirstOrDefault(a => a.Name == reportTemplate.Name) != null)
            {
                return;
            }
            ReportTemplates.Add(reportTemplate);
        }

        /// <summary>
        /// регистрирует коллекцию шаблонов
        /// </summary>
        /// <param name="reportTemplates">коллекция шаблонов</param>
        /// <param name="reportTemplate">шаблон</param>
        private static void SafeAdd(IList<ReportTemplate> reportTemplates, ReportTemplate reportTemplate)
        {
            // Same first-wins rule as RegisterTemplate, but applied to any target list.
            if (reportTemplates.FirstOrDefault(a => a.Name == reportTemplate.Name) != null)
            {
                return;
            }
            reportTemplates.Add(reportTemplate);
        }

        /// <summary>
        /// регистрирует зарегистрированные шаблоны
        /// </summary>
        /// <param name="pluginData">данные плагина</param>
        public static void RegisterTemplates(PluginData pluginData)
        {
            // Copies every registered template into the plugin's list, skipping names it already
            // has, so calling this again for the same plugin adds nothing new.
            foreach (var reportTemplate in ReportTemplates)
            {
                SafeAdd(pluginData.ReportTemplates, reportTemplate);
            }
        }
    }
}
