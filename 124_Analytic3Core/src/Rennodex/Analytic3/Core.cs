using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace Rennodex.Analytic3
{
  using Rennodex.Chromatogram.Model;
  using Rennodex.Chromatogram.Model.Helpers;

  /// <summary>
  /// Дополнительные сервисы для Аналитики 3
  /// </summary>
  public static class Core
  {
    #region Мемберы для соответствия байндингу

    /// <summary>
    /// Key of the extra that marks a channel as synthetic; read by IsMsdChannel and IsSinteticOld
    /// as a Boolean value.
    /// </summary>
    public const String IsSynteticOld = "IsSyntetic";
    public const String Color = "Color";
    public const String AnalyticExtra = "Mulder";
    public const String FileName = "FileName";
    public const String MSDSettings = "MSDSettings";

    /// <summary>
    /// Параметр определяющий видимость хроматограммы в плагинах анализа
    /// </summary>
    public const String IsVisible = "IsVisible";

    /// <summary>
    /// Opaque black in ARGB form: alpha 0xFF, red, green and blue 0. The unchecked cast is needed
    /// because 0xFF000000 is above Int32.MaxValue and becomes a negative Int32.
    /// </summary>
    public const Int32 DefaultColor = unchecked((Int32)0xFF000000);

    #endregion

    public const bool NewMethod = false;

    /// <summary>
    /// Получить контрольную сумму по пару
    /// </summary>
    public static Int32 Check(Int32 value) {
      // XOR with a fixed constant, so applying Check twice returns the original value:
      // Check(Check(x)) == x.
      return value ^ 352395284;
    }

    /// <summary>
    /// Менеджер команд
    /// </summary>
    public static ExtCommandManager ExtCommandManager { get; private set; }

    /// <summary>
    /// Стартовый конструктор
    /// </summary>
    static Core() {
      ExtCommandManager = new ExtCommandManager();
    }

    #region Разное хрень

    #region Всякие прикольные методы насчет синхронизации файлов

    /// <summary>
    /// Signals whoever holds the named event and waits for it to reset it. Returns true right away
    /// if no other process owns an event with this name, because then nobody holds the file.
    /// </summary>
    private static bool WaitEvent(String eventName, Int32 timeOut) {
      Boolean isCreate;
      var waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out isCreate);

      // This process created the event, so no other instance is listening. The handle is closed at
      // once so it does not keep the name alive.
      if (isCreate) {
        waitHandle.Close();
        waitHandle.Dispose();
        return true;
      }

      // The manual-reset event stays signalled until the owner sets Handled and calls Reset.
      waitHandle.Set();

      // Polls about every 100 ms until the event stops being signalled or timeOut runs out. For
      // example, 10000 gives up to 100 polls, roughly 10 s plus the waits.
      for (int currentTimeOut = 0; currentTimeOut < timeOut; currentTimeOut += 100) {
        bool waitEventResult = waitHandle.WaitOne(1);
        if (!waitEventResult) {
          break;
        }

        Thread.Sleep(100);
      }

      // Success means the listener reset the event. If it is still signalled, the request was not
      // handled in time.
      Boolean result = !waitHandle.WaitOne(1);
      if (!result) {
        // The unhandled request is withdrawn so the listener stops seeing it.
        waitHandle.Reset();
      }
      waitHandle.Close();
      waitHandle.Dispose();

      return result;
    }

    public static bool TryFreeFile(String fileName, Int32 timeOut = 10000) {
      return WaitEvent(fileName.MakeFreeFileEventName(), timeOut);
    }

    public static bool TryReloadFile(String fileName, Int32 timeOut = 10000) {
      return WaitEvent(fileName.MakeReloadFileEventName(), timeOut);
    }

    /// <summary>
    /// An empty name falls back to the current tick count, which gives a name no other instance
    /// waits on, so TryFreeFile returns true.
    /// </summary>
    public static String MakeFreeFileEventName(this String value) {
      if (String.IsNullOrEmpty(value)) {
        return DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
      }
      return value.MakeValid() + "freefile";
    }

    public static String MakeReloadFileEventName(this String value) {
      if (String.IsNullOrEmpty(value)) {
        return DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
      }
      return value.MakeValid() + "reloadfile";
    }

    /// <summary>
    /// Lowercases the path and replaces '.' and '\' with '_'. For example, C:\Data\a.cdf becomes
    /// c:_data_a_cdf, so different spellings of the same path map to one event name.
    /// </summary>
    private static String MakeValid(this String value) {
      return value.ToLower().ReplaceEx(".", "_").ReplaceEx("\\", "_");
    }

    private static String ReplaceEx(this String source, String search, String replace) {
      if (String.IsNullOrEmpty(source)) {
        return source;
      }
      String value = source;
      Int32 index = value.IndexOf(search, 0, StringComparison.Ordinal);

      // The search restarts from index 0 after each replacement. If replace contained search, this
      // loop would never end, so the callers here only pass "_" for "." and "\".
      while (index > -1) {
        value = value.Substring(0, index) + replace + value.Substring(index + search.Length);
        index = value.IndexOf(search, 0, StringComparison.Ordinal);
      }

      return value;
    }

    #endregion

    /// <summary>
    /// Объеденить путь.
    /// </summary>
    /// <param name="path1">Полный путь к рабочей папке.</param>
    /// <param name="path2">Путь к файлу, в рабочих случаях просто его имя.</param>
    /// <returns>Объединённый путь.</returns>
    private static String CombinePath(String path1, String path2) {
      // Splits on '\' only. Each leading ".." in path2 drops one trailing segment of path1.
      var path1List = path1.Split(new[] { '\\' }).ToList();
      var path2List = path2.Split(new[] { '\\' }).ToList();

      Int32 countPath = path2List.Count(item => item == "..");

      // When there are more ".." parts than segments in path1, the result is an empty string
      // instead of a path.
      if (countPath > path1List.Count) {
        return string.Empty;
      }

      var builder = new StringBuilder();
      for (var index1 = 0; index1 < path1List.Count - countPath; index1++) {
        // Appends two backslash characters between segments. For example, "c:\w" with "..\f.txt"
        // gives "c:\\f.txt".
        builder.Append(path1List[index1] + "\\\\");
      }

      for (var index2 = countPath; index2 < path2List.Count; index2++) {
        builder.Append(path2List[index2]);
        if (index2 < path2List.Count - 1) {
          builder.Append("\\\\");
        }
      }

      return builder.ToString();
    }

    #endregion

    #region Методы расширения

    /// <summary>
    /// Добавить хроматограмму в коллекцию хроматограмм, с удалением хроматограмм с таким же ID
    /// </summary>
    /// <param name="chromatograms">Коллекция хроматограмм</param>
    /// <param name="chromatogram">Хроматограмма для добавления</param>
    public static void AddToCollection(this Chromatograms chromatograms, Chromatogram chromatogram) {
      // Every chromatogram with the same id is removed first, so after Add the collection holds
      // exactly one item with that id. A null id matches other null ids.
      List<Chromatogram> deleteChromatograms = chromatograms.Where(item => item.GetId() == chromatogram.GetId()).ToList();
      foreach (Chromatogram deleteChrom in deleteChromatograms) {
        chromatograms.Remove(deleteChrom);
      }

      chromatograms.Add(chromatogram);
    }

    /// <summary>
    /// Является ли канал каналом для отображения на мониторе получения данных масс-спектрометра.
    /// </summary>
    public static bool IsMsdChannel(this Channel channel) {
      // Any failure, such as a non-Boolean value in the extra, is treated as "not an MSD channel".
      try {
        if (ReferenceEquals(channel, null)) {
          return false;
        }

        var fixExtra = channel.Extras[IsSynteticOld];
        if (null == fixExtra) {
          // Without the flag, a channel counts as MSD when it is not permanent and is integrable.
          return !channel.IsPermanent && channel.IsIntegrable;
        }

        return ((Boolean)fixExtra.Value) || 
               (!channel.IsPermanent && channel.IsIntegrable);
      }
      catch (Exception) {
        return false;
      }
    }

    /// <summary>
    /// Является ли канал каналом масс-спектра
    /// </summary>
    /// <remarks>Метод оставлен, т.к. надо вытеснить устаревшие выражения</remarks>
    public static bool IsSinteticOld(this Channel channel) {
      if (ReferenceEquals(channel, null)) {
        return false;
      }
      return 
        !ReferenceEquals(channel.Extras[IsSynteticOld], null) && ((Boolean)channel.Extras[IsSynteticOld].Value);
    }

    /// <summary>
    /// Очистить все данные занимаемые хроматограммой по памяти для передачи между процессами
    /// </summary>
    public static void ClearSamples(this Chromatogram chromatogram) {
      if (ReferenceEquals(chromatogram, null)) {
        return;
      }
      foreach (Channel channel in chromatogram.Channels) {
        if (!channel.IsIntegrable) {
          // Non-integrable channels always lose their samples. Integrable ones keep theirs only
          // when the chromatogram's Purpose is Sample.
          channel.Samples.Data = null;
        }
        else if (chromatogram.Purpose != ChromatogramPurpose.Sample) {
          //Не удаляем временные данные в сэмпле
          channel.Samples.Data = null;
        }
      }
    }

    /// <summary>
    /// Получить цвет линии канала в инт представлении
    /// </summary>
    public static Int32 GetIntColor(this Channel channel) {
      if (ReferenceEquals(channel, null)) {
        return DefaultColor;
      }
      Extra colorExtra = channel.Extras[Color];
      if (ReferenceEquals(colorExtra, null)) {
        return DefaultColor;
      }
      try {
        // An unboxing cast, so it only succeeds when the stored value is a boxed Int32. Any other
        // stored type falls back to DefaultColor.
        return (Int32)colorExtra.Value;
      }
      catch (Exception) {
        return DefaultColor;
      }
    }

    /// <summary>
    /// Установить цвет линии канала
    /// </summary>
    public static void SetColor(this Channel channel, Int32 color) {
      if (ReferenceEquals(channel, null)) {
        return;
      }
      channel.Extras.SetExtra(Color, color);
    }

    /// <summary>
    /// Установить цвет линии канала
    /// </summary>
    public static void SetColor(this Channel channel, Channel colorChannel) {
      // A null colorChannel gives DefaultColor because GetIntColor handles null. A null channel is
      // ignored by SetColor.
      channel.SetColor(colorChannel.GetIntColor());
    }

    /// <summary>
    /// Установить доп. свойства
    /// </summary>
    public static void SetExtra(this Extras extras, String key, Object value, String group = null) {
      if (ReferenceEquals(extras, null)) {
        return;
      }
      // Creates the entry when it is missing. After that, both Value and Group are always
      // overwritten.
      if (ReferenceEquals(extras[key], null)) {
        extras.Add(new Extra { Key = key});
      }

      var extra = extras[key];
      extra.Value = value;
      // An empty or null group is stored as AnalyticExtra.
      extra.Group = String.IsNullOrEmpty(group) ? Core.AnalyticExtra : group;
    }

    /// <summary>
    /// Установить доп. свойство если оно не существовало.
    /// </summary>
    public static void SetExtraIfNotExist(this Extras extras, String key, Object value) {
      if (ReferenceEquals(extras, null)) { return; }
      // An existing entry is left as it is, even when its value is null.
      if (!ReferenceEquals(extras[key], null)) { return; }
      SetExtra(extras, key, value);
    }

    /// <summary>
    /// Установить значения для свойств не существующих каналов.
    /// </summary>
    public static void SetupDefaultExtras(this Channel channel) {
      if (ReferenceEquals(channel, null)) { return; }
      channel.Extras.SetExtraIfNotExist(IsVisible, true);
      channel.Extras.SetExtraIfNotExist(Color, DefaultColor);
    }

    public static void SetFileName(this Chromatogram chromatogram, String fileName) {
      if (ReferenceEquals(chromatogram, null)) {
        return;
      }

      var resultFileName = fileName;
      // Relative names are resolved against the process's current directory at the time of the
      // call, not against the chromatogram's location.
      if (!Path.IsPathRooted(resultFileName)) {
        resultFileName = CombinePath(Environment.CurrentDirectory, fileName);
      }

      chromatogram.Extras.SetExtra(Core.FileName, resultFileName);
    }

    /// <summary>
    /// Получить String в нижнем регистре, если строка пустая или null, то её же
    /// </summary>
    public static String ToLowerEx(this String value) {
      if (String.IsNullOrEmpty(value)) {
        return value;
      }
      return value.ToLower();
    }

    /// <summary>
    /// Устанавливает коллекцию хроматограмм
    /// </summary>
    public static Boolean SetChromatograms(this ChromatogramPackage package, IEnumerable<Chromatogram> chromatograms) {
      // A null sequence leaves the package untouched and returns false. Otherwise the old contents
      // are always replaced.
      if (ReferenceEquals(chromatograms, null)) {
        return false;
      }

      package.Chromatograms.Clear();

      foreach (Chromatogram item in chromatograms) {
        package.Chromatograms.Add(item);
      }
      return true;
    }

    /// <summary>
    /// Получить id хроматограммы данной в пакете
    /// </summary>
    public static String GetId(this ChromatogramPackage package) {
      if (ReferenceEquals(package, null)) {
        return null;
      }
      return package.Chromatogram.GetId();
    }

    /// <summary>
    /// Получить id хроматограммы
    /// </summary>
    public static String GetId(this Chromatogram chromatogram) {
      if (ReferenceEquals(chromatogram, null)) {
        return null;
      }
      return ((IIdItem)chromatogram).Id;
    }

    /// <summary>
    /// Сравнить имена файлов без учёта регистра
    /// </summary>
    public static Boolean IsSameFileName(this String fileName1, String fileName2) {
      if (String.IsNullOrEmpty(fileName1) || String.IsNullOrEmpty(fileName2)) {
        return false;
      }
      // The comparison is case-insensitive only; paths are not normalised.
      return fileName1.ToLowerEx() == fileName2.ToLowerEx();
    }

    /// <summary>
    /// Получить поток доп параметров для конвертера мск данных
    /// </summary>
    public static MemoryStream GetMSDChannelBuilderStream(this Chromatogram chromatogram) {
      // Never returns null. An empty stream stands for "no settings", so callers can always call
      // ToArray.
      var result = new MemoryStream();
      try {
        if (ReferenceEquals(chromatogram, null)) {
          return result;
        }
        Extra msdAdditionals = chromatogram.Extras[Core.MSDSettings];
        if (ReferenceEquals(msdAdditionals, null)) {
          return result;
        }
        var value = msdAdditionals.Value as Byte[];
        if (ReferenceEquals(value, null)) {
          return result;
        }

        // A new stream over the stored array. Writes through this stream change the bytes kept in
        // the extra.
        return new MemoryStream(value);
      }
      catch (Exception) {
        return result;
      }
    }

    /// <summary>
    /// Записать доп параметры для конвертера мск данных
    /// </summary>
    public static void SetMSDChannelBuilderStream(this Chromatogram chromatogram, MemoryStream value) {
      try {
        if (ReferenceEquals(chromatogram, null)) {
          return;
        }

        // A null value throws inside the try, so nothing is stored and the existing setting stays.
        chromatogram.Extras.SetExtra(Core.MSDSettings, value.ToArray());
      }
      catch (Exception) {
        // ignored
      }
    }

    /// <summary>
    /// Получить имя файла из хроматограммы. Если файла нет, то получить файловое имя указанное в curFileName.
    /// </summary>
    /// <param name="chromatogram">Хроматограмма из которой надо получить имя файла.</param>
    /// <param name="curFileName">Имя файла средствами которого будет получено имя выходного файла.</param>
    public static String GetFileName(this Chromatogram chromatogram, String curFileName = null) {
      try {
        if (ReferenceEquals(chromatogram, null)) {
          return null;
        }
        Extra fileNameExtra = chromatogram.Extras[Core.FileName];
        if (ReferenceEquals(fileNameExtra, null)) {
          return null;
        }
        var value = fileNameExtra.Value as String;
        if (String.IsNullOrEmpty(value)) {
          return null;
        }

        // When curFileName is given, only the file name is kept from the stored value, and it is
        // moved into curFileName's directory.
        return String.IsNullOrEmpty(curFileName) ? value : Path.Combine(Path.GetDirectoryName(curFileName), Path.GetFileName(value));
      }      
      catch (Exception) {
        return null;
      }
    }

    #endregion
  }

  /// <summary>
  /// Параметры события внешней комманды 
  /// </summary>
  public class ExtCommandEventArgs : EventArgs
  {
    /// <summary>
    /// Команда обработана
    /// </summary>
    public Boolean Handled { get; set; }
  }

  /// <summary>
  /// Менеджер системных событий.
  /// </summary>
  public class ExtCommandManager : IDisposable
  {
    /// <summary>
    /// Captures the dispatcher of the thread that creates the manager. Through the static Core
    /// constructor, that is the first thread that touches Core.
    /// </summary>
    private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    private Boolean _firstRun = true;
    private readonly List<Thread> _threadList = new List<Thread>();

    /// <summary>
    /// Событие запрошен внешний сброс файла для обновления.
    /// </summary>
    public event Action<ExtCommandEventArgs> FreeFile;

    /// <summary>
    /// Событие запрошена внешняя перезагрузка файла.
    /// </summary>
    public event Action<ExtCommandEventArgs> ReloadFile;

    /// <summary>
    /// Конструктор экземпляра.
    /// </summary>
    public ExtCommandManager() {
    }

    private void FreeEvents() {
      if (_globalEventReloadFile != null) {
        _globalEventReloadFile.Close();
        _globalEventReloadFile.Dispose();
        _globalEventReloadFile = null;
      }

      if (_globalEventFreeFile != null) {
        _globalEventFreeFile.Close();
        _globalEventFreeFile.Dispose();
        _globalEventFreeFile = null;
      }
    }

    private void FreeThreads() {
      if (_threadList.Count > 0) {
        foreach (Thread th in _threadList) {
          // Thread.Abort ends the listener threads that are blocked in WaitOne. It must run before
          // FreeEvents, so no thread is waiting on a closed handle.
          th.Abort();
        }
        _threadList.Clear();
      }
    }

    public void AsyncTakeFile(String fileName) {
      try {
        // Repeated requests for the same file are ignored. Because _lastFile is set before
        // dispatch, a failed TakeFile is not retried for that name.
        if (fileName == _lastFile) {
          return;
        }

        _lastFile = fileName;
        if(_dispatcher == null) {
          _dispatcher = Dispatcher.CurrentDispatcher;
        }
        // TakeFile runs asynchronously on the dispatcher thread. The handles and threads are then
        // only created there.
        _dispatcher.BeginInvoke(new Action<String>(TakeFile), fileName);
      }
      catch (Exception) {
        // ignored
      }
    }


    private void TakeFile(String fileName) {
      try {
        if (String.IsNullOrEmpty(fileName)) {
          return;
        }

        FreeThreads();
        FreeEvents();
        // The names match TryFreeFile and TryReloadFile, so other instances can reach this one
        // through them.
        _globalEventFreeFile = new EventWaitHandle(false, EventResetMode.ManualReset, fileName.MakeFreeFileEventName());
        _globalEventReloadFile = new EventWaitHandle(false, EventResetMode.ManualReset, fileName.MakeReloadFileEventName());

        _threadList.Add(new Thread(BackgroundFreeFileThread) { IsBackground = true, Priority = ThreadPriority.Highest, Name = "Analytic3.ExtCommandManager.FreeFile" });
        _threadList.Add(new Thread(BackgroundReloadFileThread) { IsBackground = true, Priority = ThreadPriority.Highest, Name = "Analytic3.ExtCommandManager.ReloadFile" });

        foreach (Thread th in _threadList) {
          th.Start();
        }
      }
      catch (Exception) {
        // ignored
      }
    }

    private void BackgroundFreeFileThread() {
      try {
        // Loops while the event is signalled. If no handler sets Handled, the event stays set until
        // the requester withdraws it, and the handler fires again after a short pause.
        while (_globalEventFreeFile.WaitOne()) {
          var eventArgs = new ExtCommandEventArgs();
          if (FreeFile != null) {
            // Handlers run on the dispatcher thread, and this call blocks until they finish.
            _dispatcher.Invoke(FreeFile, eventArgs);
          }
          if (eventArgs.Handled) {
            // The reset is what WaitEvent in the requesting process detects as success.
            _globalEventFreeFile.Reset();
          }
          else {
            Thread.Sleep(100);
          }
        }
      }
      catch (Exception) {
        // ignored
      }
    }

    private void BackgroundReloadFileThread() {
      try {
        while (_globalEventReloadFile.WaitOne()) {
          var eventArgs = new ExtCommandEventArgs();
          if (ReloadFile != null) {
            _dispatcher.Invoke(ReloadFile, eventArgs);
          }
          if (eventArgs.Handled) {
            _globalEventReloadFile.Reset();
          }
          else {
            Thread.Sleep(100);
          }
        }
      }
      catch (Exception) {
        // ignored
      }
    }

    private EventWaitHandle _globalEventFreeFile;
    private EventWaitHandle _globalEventReloadFile;
    private String _lastFile;

    /// <summary>
    /// Only the handles are closed here; the listener threads are not stopped. The blocked WaitOne
    /// then throws, and that exception is swallowed.
    /// </summary>
    public void Dispose() {
      try {
        FreeEvents();
      }
      catch (Exception) {
        // ignored
      }
    }
  }
}
