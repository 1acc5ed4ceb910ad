/*
 * Keeps settings as key–value tables that are loaded from and saved to XML files, and binds them
 * to properties of WPF elements and plain objects. Storage owns two tables, global and project,
 * loads them in its static constructor from files in a hidden settings folder, and saves both when
 * the WPF application exits. Each UniversalStorage holds a dictionary of stored values and a list
 * of registered elements. Registering an element points its ValueFunc at that dictionary, and Save
 * copies each element's current value back before writing. Store markup extensions register from
 * XAML, while RegisterObject builds getter/setter elements by reflection over an object's
 * properties. Utils, StaticLog and Common supply path, reflection and conversion helpers, plus a
 * log that buffers entries until a handler subscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.MSD.Settings.UI.Classes
{
    /// <summary>
    /// Loading happens before any element can register, so values read from disk are already in the
    /// table when Register looks for them.
    /// </summary>
    public static class Storage
    {
        #region Подготовка, загрузка, сохранение

        /// <summary>
        /// Bare file names. GetStorageFileName places them in the settings folder, and they are
        /// then loaded into UniversalStorage and ProjectStorage respectively.
        /// </summary>
        public const string Global = "Global.xml";
        public const string Local = "Local.xml";

        private static UniversalStorage _universalStorage;
        private static UniversalStorage _projectStorage;

        static Storage()
        {
            // Runs the first time Storage is touched. Elements that register later find their
            // saved values already present and are refreshed from them.
            UniversalStorage.Load(GetStorageFileName(Global));
            ProjectStorage.Load(GetStorageFileName(Local));

            var app = Application.Current;
            // The exit handler is only attached when a WPF Application exists. Without one,
            // nothing saves automatically and Save must be called explicitly.
            if (!ReferenceEquals(app, null))
                app.Exit += (sender, args) =>
                    {
                        UniversalStorage.Save();
                        ProjectStorage.Save();
                    };
        }

        private static string GetStorageFileName(string name)
        {
            // A null result makes Load reset registered elements to their defaults, and makes Save
            // return without writing.
            if (string.IsNullOrEmpty(name)) return null;
            // The path becomes RootFolder\Settings\<name>. The folder is created hidden when it
            // does not exist yet.
            var path = Utils.GetConfigDirectory("Settings");
            if (string.IsNullOrEmpty(path))
                path = Utils.GetConfigDirectory(name);
            if (!Directory.Exists(path)) Utils.CreateHiddenDirectory(path);
            return Path.Combine(path, name);
        }

        #endregion

        /// <summary>
        /// Хранилище глобальных параметров
        /// </summary>
        public static UniversalStorage UniversalStorage
        {
            get
            {
                // Created lazily on first access, so the static constructor and every caller share
                // the same instance.
                return _universalStorage ?? (_universalStorage = new UniversalStorage());
            }
        }

        /// <summary>
        /// Хранилище параметров проекта
        /// </summary>
        public static UniversalStorage ProjectStorage
        {
            get
            {
                return _projectStorage ?? (_projectStorage = new UniversalStorage());
            }
        }
    }

    /// <summary>
    /// Класс, хранящий адресованные ему данные и механизм их сохранения и загрузки
    /// </summary>
    public class UniversalStorage
    {
        private string _fileName;

        /// <summary>
        /// Добавление элемента к списку хранящихся данных
        /// </summary>
        public void Register(IUniversalStorageElement us)
        {
            // Registering a key again replaces the earlier element, but the stored value for that
            // key is kept.
            RemoveRegistered(us.Key);
            var load = false;
            // A new key is seeded with the element's default. A key that already exists, from a
            // loaded file or an earlier registration, keeps its value, and that value is pushed
            // into the element below.
            if (!_storedValues.ContainsKey(us.Key))
            {
                _storedValues[us.Key] = us.DefaultValue;
            }
            else
            {
                load = true;
            }
            // Reads the table by key on every call, so values merged in by a later Load are seen
            // on the next Refresh.
            us.ValueFunc = (a) => _storedValues[a.Key];
            _usList.Add(us);
            if (load)
            {
                us.Refresh();
            }
        }

        public void RegisterObject(object value, string prefix = "")
        {
            // Collections are not walked. A string passed directly is also an IEnumerable, so it
            // is skipped here.
            if (value is System.Collections.IEnumerable) return;
            // The bracketed prefix is only used in keys. Nested objects receive the raw prefix and
            // format it again themselves.
            var pref = string.IsNullOrEmpty(prefix) ? "" : string.Format("[{0}] ", prefix);
            if (ReferenceEquals(value, null)) return;
            var properties = value.GetType().GetProperties();
            foreach (var info in properties)
            {
                Func<object> getter = null;
                Action<object> setter = null;
                // A property is treated as a plain value when its type or its base type is listed
                // in AllowedTypes. An enum property qualifies through its base type System.Enum,
                // and an object-typed property qualifies because it has no base type. Any other
                // type is walked as a nested object.
                if (!Utils.AllowedTypes.Contains(info.PropertyType.FullName))
                {
                    var baseType = info.PropertyType.BaseType;
                    if (!ReferenceEquals(baseType, null) &&
                        !Utils.AllowedTypes.Contains(baseType.FullName))
                    {
                        // The nested object keeps the same prefix, so its keys are grouped with
                        // the parent's. A type already being walked is not entered again.
                        if (_walkedTypes.Contains(info.PropertyType)) continue;
                        _walkedTypes.Add(info.PropertyType);
                        try
                        {
                            RegisterObject(info.GetValue(value, null), prefix);
                        }
                        finally
                        {
                            _walkedTypes.Remove(info.PropertyType);
                        }
                        continue;
                    }
                }
                // Only read-write properties become stored values. Read-only properties of plain
                // types are ignored.
                if (
                    info.CanRead &&
                    info.CanWrite &&
                    info.DeclaringType != null)
                {
                    // With prefix "Main" and a property Width declared in class Layout, the key is
                    // "[Main] Layout_Width".
                    var key = string.Format("{0}{1}_{2}",
                                pref,
                                info.DeclaringType.Name,
                                info.Name);
                    // The closures capture this property and this object. StorageElement records
                    // the property's value at this moment as its default.
                    Register(key, getter ?? (getter = () => info.GetValue(value, null)), setter ?? (setter = (a) => info.SetValue(value, a, null)));
                }
            }
        }

        /// <summary>
        /// Добавление к списку хранящихся данный по указанному индексу
        /// </summary>
        /// <param name="name">Ключ</param>
        /// <param name="getter">Метод, возвращающий значение элемента</param>
        /// <param name="setter">Метод, устанавливающий значение элемента</param>
        public void Register(string name, Func<object> getter, Action<object> setter)
        {
            Register(new StorageElement(name, getter, setter));
        }

        /// <summary>
        /// Удаление из списка данных с указанным индексом
        /// </summary>
        /// <param name="name">Ключ</param>
        public void RemoveRegistered(string name)
        {
            // Removes only the registered elements. The stored value stays in the table and is
            // still written by Save.
            var tmp = _usList.Where(a => a.Key == name).ToList();
            foreach (var t in tmp)
            {
                _usList.Remove(t);
            }
        }

        /// <summary>
        /// Обновление всех зарегистрированных объектов
        /// </summary>
        public void RefreshAll()
        {
            // Pushes each element's stored value (or its default) into its target. Load calls this
            // after merging a file.
            foreach (var us in _usList)
            {
                us.Refresh();
            }
        }

        #region Privates
        // Содержит пары (<ключ>, <значение>)
        private readonly Dictionary<string, object> _storedValues = new Dictionary<string, object>();
        // Элементы, которым следует выставлять значения
        private readonly List<IUniversalStorageElement> _usList = new List<IUniversalStorageElement>();
        // Types of nested objects currently being walked by RegisterObject
        private readonly HashSet<Type> _walkedTypes = new HashSet<Type>();

        /// <summary>
        /// Массив данных для диска
        /// </summary>
        private List<CustomDicElement> GetList()
        {
            // Flattens the whole table, including keys that no registered element uses any more,
            // into the list form that XmlSerializer writes.
            return _storedValues.Select(storedValue => new CustomDicElement(
                storedValue.Key,
                storedValue.Value)).ToList();
        }

        /// <summary>
        /// Инициализация массива данных с диска
        /// </summary>
        private void SetList(IEnumerable<CustomDicElement> elements)
        {
            // Merges entries from the file into the table. Existing keys are overwritten, and keys
            // missing from the file are kept.
            foreach (var element in elements)
            {
                _storedValues[element.Key] = element.Value;
            }
        }

        /// <summary>
        /// One key–value pair of the XML file. XmlSerializer needs this public type and the
        /// parameterless constructor below.
        /// </summary>
        [Serializable]
        public class CustomDicElement
        {
            public string Key { get; set; }
            public object Value { get; set; }

            public CustomDicElement(string key, object value)
            {
                Key = key;
                Value = value;
            }

            public CustomDicElement()
            {
            }
        }

        /// <summary>
        /// Выставить значения по умолчанию
        /// </summary>
        private void ClearAll()
        {
            // Writes each element's default through its CurrentValue setter. The table itself is
            // not changed.
            foreach (var us in _usList)
            {
                us.CurrentValue = us.DefaultValue;
            }
        }
        #endregion

        /// <summary>
        /// Сохранить на диск
        /// </summary>
        public void Save()
        {
            // Uses the file name remembered by the last Load or Save call.
            Save(_fileName);
        }

        public void UpdateStoreStartWith(string key)
        {
            // Copies current values into the table for a group of keys, e.g. every key starting
            // with "[Main] " registered by RegisterObject with prefix "Main".
            foreach (var element in _usList.Where(a => a.Key.StartsWith(key)))
            {
                UpdateStore(element);
            }
        }

        public void UpdateStore(string key)
        {
            // Only the first element with the key is used. An unknown key leaves the table
            // unchanged.
            var element = _usList.FirstOrDefault(a => a.Key == key);
            if (ReferenceEquals(element, null)) return;
            UpdateStore(element);
        }

        public void UpdateStore(IUniversalStorageElement element)
        {
            // Updates only the in-memory table. Nothing reaches the disk until Save.
            _storedValues[element.Key] = element.CurrentValue;
        }

        /// <summary>
        /// Сохранить на диск
        /// </summary>
        public void Save(string fileName)
        {
            try
            {
                // The name is remembered even when it is empty, so a later parameterless Save also
                // writes nothing.
                _fileName = fileName;
                if (string.IsNullOrEmpty(fileName)) return;
                // Current values of registered elements overwrite the table before writing, so
                // unsaved edits in bound properties are captured.
                foreach (var us in _usList)
                {
                    _storedValues[us.Key] = us.CurrentValue;
                }
                var ser = new XmlSerializer(typeof(List<CustomDicElement>));
                // The table is serialized in memory first and then replaces the whole file, so the
                // file always holds the whole table and never leftovers.
                using (var ms = new MemoryStream())
                {
                    ser.Serialize(ms, GetList());
                    File.WriteAllBytes(fileName, ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and the caller is not told whether the file
                // was written.
                StaticLog.Log(ex);
            }
        }

        /// <summary>
        /// Загрузить с диска
        /// </summary>
        public void Load(string fileName)
        {
            try
            {
                _fileName = fileName;
                // A missing file resets registered elements to their defaults and leaves the table
                // as it is.
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                {
                    ClearAll();
                    return;
                }
                if (File.Exists(fileName))
                {
                    var ser = new XmlSerializer(typeof(List<CustomDicElement>));
                    using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // The file replaces no keys wholesale; SetList merges its entries into the
                        // existing table.
                        SetList((List<CustomDicElement>)ser.Deserialize(fs));
                    }
                    // Elements that registered before this Load receive the loaded values here.
                    // Elements that register afterwards receive them inside Register.
                    RefreshAll();
                }
            }
            catch (Exception ex)
            {
                StaticLog.Log(ex);
            }
        }
    }

    /// <summary>
    /// Расширение <see cref="MarkupExtension"/> для сохранения данных в хранилище
    /// </summary>
    /// <typeparam name="T">Тип сохраняемого значения</typeparam>
    public class Store<T> : MarkupExtension, IUniversalStorageElement
    {
        // Устанавливаемый объект
        private DependencyObject _targetObject;
        // Свойство устанавливаемого объекта
        private PropertyInfo _propertyInfo;
        /// <summary>
        /// Целевое свойство
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Значение по умолчанию. Сохраняемое значение
        /// </summary>
        public T DefValue { get; set; }
        /// <summary>
        /// Ключ
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Значение по умолчанию. Сохраняемое значение
        /// </summary>
        public object DefaultValue
        {
            get
            {
                // Boxes the typed default so the storage can seed the table with it.
                return DefValue;
            }
        }
        /// <summary>
        /// Set by UniversalStorage.Register. A non-null value means this instance is already
        /// registered.
        /// </summary>
        public Func<IUniversalStorageElement, object> ValueFunc { get; set; }

        public Store()
        {
            // The XAML parser sets Path, Key or DefValue only after construction, so registration
            // in the global store happens in ProvideValue once Key is known.
        }

        /// <summary>
        /// Registers at once, before any target exists. The stored value can then only be reached
        /// through Value or CurrentValue until ProvideValue finds a target.
        /// </summary>
        public Store(string path, T defValue, string name, StorageLocations store)
        {
            Path = path;
            DefValue = defValue;
            Key = name;
            Register(store);
        }

        private void Register(StorageLocations store)
        {
            // Only these two locations register the element. Any other value leaves it
            // unregistered, so it works only from its default.
            switch (store)
            {
                case StorageLocations.Global:
                    Storage.UniversalStorage.Register(this);
                    break;
                case StorageLocations.Project:
                    Storage.ProjectStorage.Register(this);
                    break;
            }
        }

        internal object Value
        {
            get
            {
                var converter = ValueFunc;
                // The stored value (or the default when unregistered) is passed through Convert,
                // so subclasses can turn the stored form into the property's type.
                return converter != null ? Convert(converter(this)) : Convert(DefValue);
            }
        }

        /// <summary>
        /// Установка сохранённого значения в целевое свойство
        /// </summary>
        public void Refresh()
        {
            // Does nothing until ProvideValue has found a target property. The name in Path must
            // match a public CLR property of the target.
            if (_propertyInfo != null)
                _propertyInfo.SetValue(_targetObject, Value, null);
        }

        /// <summary>
        /// Сохраняемое значение
        /// </summary>
        public object CurrentValue
        {
            get
            {
                // Without a target, returns the stored value, or the default when unregistered.
                if (_propertyInfo == null)
                    return ValueFunc != null ? ValueFunc(this) : DefaultValue;
                // Reads the live property and converts it back to the stored form, e.g. a
                // GridLength to its double.
                return ConvertBack(_propertyInfo.GetValue(_targetObject, null));
            }
            set
            {
                // Converts the stored form to the property's type before writing, the reverse of
                // the getter.
                _propertyInfo.SetValue(_targetObject, Convert(value), null);
            }
        }

        /// <summary>
        /// Установка значения
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                // Thrown on purpose so the catch below logs it and XAML receives null.
                if (string.IsNullOrEmpty(Path))
                    throw new ArgumentNullException("Path", "Path не может быть null");
                // XAML sets Key, Path and DefValue after construction, so registration in the
                // global store happens here. Instances built with the other constructor already
                // have ValueFunc set and are not registered twice.
                if (ValueFunc == null && !string.IsNullOrEmpty(Key))
                    Register(StorageLocations.Global);
                var provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
                _targetObject = (DependencyObject)provideValueTarget.TargetObject;
                // Registration above runs before these assignments, so the Refresh inside Register
                // cannot reach the target. The stored value reaches it through the return value
                // below instead.
                _propertyInfo = _targetObject.GetType().GetProperty(Path);
                return Value;
            }
            catch (Exception ex)
            {
                // Any failure, such as a target that is not a DependencyObject, is logged, and the
                // property receives null.
                StaticLog.Log(ex);
                return null;
            }
        }

        /// <summary>
        /// Identity by default. Subclasses override this pair when the stored type differs from the
        /// property type.
        /// </summary>
        public virtual object Convert(object value)
        {
            return value;
        }

        public virtual object ConvertBack(object value)
        {
            return value;
        }
    }

    /// <summary>
    /// Расширение <see cref="Store{T}"/> для типа <see cref="double"/>
    /// </summary>
    public class StoreDouble : Store<double>
    {
        public StoreDouble()
        { }

        public StoreDouble(string path, double defValue, string name, StorageLocations store)
            : base(path, defValue, name, store)
        { }
    }

    /// <summary>
    /// Расширение <see cref="Store{T}"/> для типа <see cref="bool"/>
    /// </summary>
    public class StoreBool : Store<bool>
    {
        public StoreBool()
        { }

        public StoreBool(string path, bool defValue, string name, StorageLocations store)
            : base(path, defValue, name, store)
        { }
    }

    /// <summary>
    /// Расширение <see cref="Store{T}"/> для типа <see cref="GridLength"/>
    /// </summary>
    public class StoreGridLength : Store<double>
    {
        public StoreGridLength()
        { }

        /// <summary>
        /// Only the numeric part of the default is stored.
        /// </summary>
        public StoreGridLength(string path, GridLength defValue, string name, StorageLocations store)
            : base(path, defValue.Value, name, store)
        {

        }

        public override object Convert(object value)
        {
            // Rebuilds a pixel length from the stored number. A length of 2* is stored as 2 and
            // comes back as 2 pixels.
            return new GridLength((double)value);
        }

        public override object ConvertBack(object value)
        {
            return ((GridLength)value).Value;
        }
    }

    /// <summary>
    /// Расширение <see cref="Store{T}"/> для типа <see cref="WindowState"/>
    /// </summary>
    public class StoreWindowState : Store<string>
    {
        public StoreWindowState()
        { }

        public StoreWindowState(string path, WindowState defValue, string name, StorageLocations store)
            : base(path, defValue.ToString(), name, store)
        { }

        public override object Convert(object value)
        {
            WindowState result;
            // Parsing ignores case, so "maximized" gives Maximized. Null or unknown text,
            // including a non-string value, falls back to Normal.
            if (!Enum.TryParse(value as string, true, out result))
                result = WindowState.Normal;
            return result;
        }

        public override object ConvertBack(object value)
        {
            return ((WindowState)value).ToString();
        }
    }

    /// <summary>
    /// Расширение <see cref="Store{T}"/> для типа <see cref="String"/>
    /// </summary>
    public class StoreString : Store<string>
    {
        public StoreString()
        { }

        public StoreString(string path, string defValue, string name, StorageLocations store)
            : base(path, defValue, name, store)
        { }
    }

    /// <summary>
    /// Wraps a getter/setter pair so that any property, not only a WPF one, can be stored.
    /// RegisterObject creates these.
    /// </summary>
    public class StorageElement : IUniversalStorageElement
    {
        public string Key { get; private set; }
        public object DefaultValue { get; private set; }

        public object CurrentValue
        {
            get
            {
                return _getter();
            }
            set
            {
                _setter(value);
            }
        }

        public Func<IUniversalStorageElement, object> ValueFunc { get; set; }

        public StorageElement(string key, Func<object> getter, Action<object> setter)
        {
            _getter = getter;
            _setter = setter;
            Key = key;
            // The getter is called once here, so the property's value at construction time becomes
            // the default used when no stored value exists.
            DefaultValue = _getter();
        }

        public void Refresh()
        {
            var converter = ValueFunc;
            // Applies the stored value, or the default captured at construction when the element
            // is not registered.
            _setter(converter != null ? converter(this) : DefaultValue);
        }

        private readonly Func<object> _getter;
        private readonly Action<object> _setter;
    }

    public static class Utils
    {
        public static void Copy(object source, object dest)
        {
            var properties1 = source.GetType().GetProperties();
            var properties2 = dest.GetType().GetProperties();

            foreach (var info in properties1)
            {
                // Only properties whose exact type name is listed are copied. Enum-typed
                // properties are skipped because only System.Enum itself is listed.
                if (!AllowedTypes.Contains(info.PropertyType.FullName))
                    continue;
                // Matches destination properties by name only. A type mismatch fails in SetValue
                // and is logged.
                var dInfo = properties2.FirstOrDefault(a => a.Name == info.Name);
                if (ReferenceEquals(dInfo, null)) continue;
                try
                {
                    // Each property is copied independently, so one failure does not stop the
                    // remaining copies.
                    dInfo.SetValue(dest, info.GetValue(source, null), null);
                }
                catch (Exception ex)
                {
                    StaticLog.Log(ex);
                }
            }
        }

        public static string ToString(Enum val)
        {
            // Uses the enum's TypeConverter, which yields names such as "Maximized" or a
            // comma-separated list for flag combinations.
            var converter = TypeDescriptor.GetConverter(val.GetType());

            return ReferenceEquals(converter, null) ? null : converter.ConvertToString(val);
        }

        public static int ToInt(System.Windows.Media.Color color)
        {
            // Packs alpha into the top byte. A=0xFF, R=0x10, G=0x20, B=0x30 gives 0xFF102030,
            // which is negative as an int.
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B);
        }

        public static System.Windows.Media.Color ToColor(int integer)
        {
            // Masking each shifted byte with 0xFF undoes sign extension, so the negative int from
            // ToInt returns A=0xFF.
            return new System.Windows.Media.Color
                            {
                                A = Convert.ToByte(integer >> 24 & 0xFF),
                                R = Convert.ToByte(integer >> 16 & 0xFF),
                                G = Convert.ToByte(integer >> 8 & 0xFF),
                                B = Convert.ToByte(integer & 0xFF),
                            };
        }

        public const char Delimiter = '\t';

        /// <summary>
        /// Every item is followed by a tab, including the last: ["a","b"] becomes "a\tb\t".
        /// </summary>
        public static string ToString(List<string> list)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var item in list)
            {
                sb.Append(item);
                sb.Append(Delimiter);
            }
            return sb.ToString();
        }

        public static List<string> ToList(string elements)
        {
            if(string.IsNullOrEmpty(elements)) return new List<string>();
            var el = elements.Split(Delimiter);
            // Empty pieces are dropped, so the trailing tab disappears, and so do empty items. An
            // item that contains a tab comes back as several items.
            return el.Where(a => !string.IsNullOrEmpty(a)).ToList();
        }

        public static System.Threading.Mutex CreateFileMutex(string fileName)
        {
            // Backslashes are replaced because the system reserves them in mutex names for
            // namespace prefixes. The mutex is created unowned.
            return new System.Threading.Mutex(false, "Analytic31" + fileName.Replace("\\", "_"));
        }

        public static void CreateHiddenDirectory(string path)
        {
            var di = new DirectoryInfo(path);
            if (di.Exists) return;
            di.Create();
            // Refresh reloads the attributes of the newly created folder, so adding Hidden keeps
            // its other attribute flags.
            di.Refresh();
            di.Attributes |= FileAttributes.Hidden;
        }

        /// <summary>
        /// Type names treated as plain values by RegisterObject and Copy. Nullable types and
        /// structs such as Color are not listed.
        /// </summary>
        public static string[] AllowedTypes = new[]
                                                  {
                                                      typeof(Int32).FullName,
                                                      typeof(UInt32).FullName,
                                                      typeof(Enum).FullName,
                                                      typeof(Byte).FullName,
                                                      typeof(Int16).FullName,
                                                      typeof(UInt16).FullName,
                                                      typeof(Int64).FullName,
                                                      typeof(UInt64).FullName,
                                                      typeof(Single).FullName,
                                                      typeof(Double).FullName,
                                                      typeof(Boolean).FullName,
                                                      typeof(String).FullName,
                                                  };

        public static string MakeFileNameValid(string fileName)
        {
            return RepaceInvalidChars(fileName, Path.GetInvalidFileNameChars());
        }

        public static string MakeDirectoryNameValid(string dirName)
        {
            return RepaceInvalidChars(dirName, Path.GetInvalidPathChars());
        }

        private static string RepaceInvalidChars(string value, char[] chars)
        {
            var sb = new System.Text.StringBuilder();

            for (var i = 0; i < value.Length; i++)
            {
                var chr = value[i];
                // Each invalid character becomes "-", e.g. MakeFileNameValid("a:b") returns "a-b".
                // Length is preserved.
                if (chars.Any(a => a == chr))
                    sb.Append("-");
                else
                    sb.Append(chr);
            }

            return sb.ToString();
        }

        public static string GetConfigDirectory(string lastName)
        {
            // Cleans only the last folder name. The root comes from Common.RootFolder.
            return Path.Combine(Common.RootFolder, MakeDirectoryNameValid(lastName));
        }
    }

    public static class StaticLog
    {
        /// <summary>
        /// At most this many entries are kept while no handler is subscribed. Later entries are
        /// dropped until a handler appears.
        /// </summary>
        public const int BufferCapacity = 1000;
        internal class BufferedLog
        {
            public object Sender { get; private set; }
            public LogEventArgs Args { get; private set; }

            public BufferedLog(object sender, LogEventArgs args)
            {
                Sender = sender;
                Args = args;
            }
        }
        private static readonly List<BufferedLog> Logs = new List<BufferedLog>();

        private static LogEvent _logObject;
        public static event LogEvent OnLog
        {
            add
            {
                LogEvent orig;
                LogEvent comp;
                do
                {
                    orig = _logObject;
                    var next = (LogEvent)Delegate.Combine(orig, value);
                    // Lock-free subscription: the combined delegate is stored only if no other
                    // thread changed the field since it was read, otherwise the loop retries.
                    comp = System.Threading.Interlocked.CompareExchange(ref _logObject, next, orig);
                }
                while (comp != orig);
            }
            remove
            {
                LogEvent orig;
                LogEvent comp;
                do
                {
                    orig = _logObject;
                    // Same retry scheme as add, so concurrent unsubscribes do not lose each
                    // other's changes.
                    var next = (LogEvent)Delegate.Remove(orig, value);
                    comp = System.Threading.Interlocked.CompareExchange(ref _logObject, next, orig);
                }
                while (comp != orig);
            }
        }

        private static void AddToBuffer(BufferedLog log)
        {
            if (Logs.Count < BufferCapacity)
                Logs.Add(log);
        }

        public static void ClearBuffer()
        {
            // With a handler present, the buffered entries are delivered. Without one, they are
            // discarded.
            if (Logs.Any() && !TrySendBuffer())
                Logs.Clear();
        }

        private static bool TrySendBuffer()
        {
            // Takes a snapshot of the handler so that a concurrent unsubscribe cannot null it
            // during the loop.
            var log = _logObject;
            if (log == null) return false;
            foreach (var bufferedLog in Logs)
            {
                log(bufferedLog.Sender, bufferedLog.Args);
            }
            Logs.Clear();
            return true;
        }


        public static void LogObject(object sender, LogEventArgs args)
        {
            var log = _logObject;
            if (log != null)
            {
                // Buffered entries are delivered first, so a handler sees entries in the order
                // they were logged.
                if (Logs.Any()) TrySendBuffer();
                log(sender, args);
            }
            else
            {
                AddToBuffer(new BufferedLog(sender, args));
            }
        }

        public static void Log(Exception ex)
        {
            LogObject(null, new LogEventArgs(ex));
        }

        public static void LogObject(object sender, Exception ex)
        {
            LogObject(sender, new LogEventArgs(ex));
        }

        public static void LogObject(object sender, string type, string message, params object[] args)
        {
            LogObject(sender, new LogEventArgs(
                string.Format(message, args),
                type));
        }

        public static void Log(string type, string message, params object[] args)
        {
            // A null message is replaced by an empty one before formatting.
            LogObject(null, new LogEventArgs(
                string.Format(message ?? string.Empty, args),
                type));
        }
    }

    public class LogEventArgs
    {
        public const string Error = "Error";
        public const string Info = "Info";
        public const string Panel = "Panel";
        public const string PanelStage = "Panel Stage";
        public const string PanelRecord = "Panel Record";
        public const string PanelWarning = "Panel Warning";
        public const string PanelError = "Panel Error";
        public Exception Exception { get; private set; }
        public string Text { get; private set; }
        public string Type { get; private set; }
        public LogEventArgs(Exception ex)
        {
            Exception = ex;
            // Exception entries are always typed Error.
            Type = Error;
        }
        public LogEventArgs(string text, string type = null)
        {
            Text = text;
            // A null or empty type is recorded as Info.
            Type = string.IsNullOrEmpty(type) ? Info : type;
        }
    }

    public static class Common
    {
        public static string RootFolder
        {
            get
            {
                // A fixed subfolder of the machine-wide application data folder, shared by all
                // users.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Rennodex\Panel\CustomData";
            }
        }

        public static void CheckFolder()
        {

        }

        #region Reflection
        public static bool IsNull(this object value)
        {
            // ReferenceEquals ignores any overloaded == on the value's type.
            return ReferenceEquals(value, null);
        }

        public static bool IsNotNull(this object value)
        {
            return !ReferenceEquals(value, null);
        }

        /// <summary>
        /// Walks a property path segment by segment. For "Layout.Columns[1].Width" it reads Layout,
        /// takes the second element of Columns, then reads Width. Null comes back when any step
        /// cannot be resolved.
        /// </summary>
        public static object GetValue(this object source, IEnumerable<string> pathArray)
        {
            if (ReferenceEquals(source, null) || ReferenceEquals(pathArray, null)) return null;
            var pathCount = pathArray.Count();
            if (pathCount == 0) return null;
            var type = source.GetType();
            var name = pathArray.First();
            var arr = name.Split('[');
            var idx = -1;
            if (arr.Count() > 1)
            {
                name = arr[0];
                // The index is zero-based and stored plus one, because the loop below decrements
                // before testing: [0] becomes 1 and stops at the first item.
                idx = int.Parse(arr[1].Split(']').First()) + 1;
            }
            var pInfo = type.GetProperty(name);
            if (ReferenceEquals(pInfo, null)) return null;
            var val = pInfo.GetValue(source, null);
            // An index on the final segment is ignored, and the whole property value is returned.
            if (pathCount == 1) return val;
            var enumerable = val as System.Collections.IEnumerable;
            if (ReferenceEquals(enumerable, null))
            {
                return val == null ? null : val.GetValue(pathArray.Skip(1));
            }
            // A collection reached without an index gives null. Strings count as collections here,
            // so a path through a string property stops.
            if (idx < 0) return null;
            foreach (var item in enumerable)
            {
                // For [1], idx is 2: the first item brings it to 1 and is skipped, the second
                // brings it to 0 and is returned. An index past the end gives null.
                if (--idx > 0) continue;
                return item.GetValue(pathArray.Skip(1));
            }
            return null;
        }

        public static object GetValue(this object source, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            return source.GetValue(path.Split('.'));
        }

        /// <summary>
        /// Walks the path like GetValue and writes the last property. It returns false when any
        /// step cannot be resolved.
        /// </summary>
        public static bool SetValue(this object source, IEnumerable<string> pathArray, object value)
        {
            if (ReferenceEquals(source, null)) return false;
            var pathCount = pathArray.Count();
            if (pathCount == 0) return false;
            var type = source.GetType();
            var name = pathArray.First();
            var arr = name.Split('[');
            var idx = -1;
            if (arr.Count() > 1)
            {
                name = arr[0];
                idx = int.Parse(arr[1].Split(']').First()) + 1;
            }
            var pInfo = type.GetProperty(name);
            if (ReferenceEquals(pInfo, null)) return false;
            // The final property is written directly, and any index on this segment is ignored.
            if (pathCount == 1)
            {
                pInfo.SetValue(source, value, null);
                return true;
            }
            var val = pInfo.GetValue(source, null);
            var enumerable = val as System.Collections.IEnumerable;
            if (ReferenceEquals(enumerable, null))
            {
                return !ReferenceEquals(val, null) && val.SetValue(pathArray.Skip(1), value);
            }
            if (idx < 0) return false;
            foreach (var item in enumerable)
            {
                if (--idx > 0) continue;
                return item.SetValue(pathArray.Skip(1), value);
            }
            return false;
        }

        public static bool SetValue(this object source, string path, object value)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // Segments are separated by dots, so property names containing dots cannot be
            // addressed.
            return source.SetValue(path.Split('.'), value);
        }
        #endregion
    }
}
