using System;
using System.Collections.ObjectModel;
using Rennodex.Panel.Common.Helpers;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.SvcOps.Model;

/// <summary>
/// Алгоритм СО
/// </summary>
public class SmartOperation : NotifyPropertyChanged
{
    /// <inheritdoc />
    public SmartOperation()
    {
    }

    /// <summary>Имя свойства "Секции"</summary>
    public const string SectionsPropertyName = "Sections";

    private ObservableCollection<SmartOperationProcessingSection> _sections = new ObservableCollection<SmartOperationProcessingSection>();
    

    /// <summary>
    /// Секции операций
    /// </summary>
    public ObservableCollection<SmartOperationProcessingSection> Sections
    {
        get { return _sections; }
        set { SetProperty(ref _sections, value, SectionsPropertyName); }
    }

    /// <summary>Имя свойства "Наименование RU"</summary>
    public const string NameRuPropertyName = "NameRu";

    /// <summary>
    /// Наименование
    /// </summary>
    private string _nameRu;

    /// <summary>
    /// Наименование
    /// </summary>
    public string NameRu
    {
        get { return _nameRu; }
        set { SetProperty(ref _nameRu, value, NameRuPropertyName); }
    }


    /// <summary>Имя свойства "Наименование EN"</summary>
    public const string NameEnPropertyName = "NameEn";

    /// <summary>
    /// Наименование
    /// </summary>
    private string _nameEn;

    /// <summary>
    /// Наименование
    /// </summary>
    public string NameEn
    {
        get { return _nameEn; }
        set { SetProperty(ref _nameEn, value, NameEnPropertyName); }
    }

    /// <summary>Имя свойства "Наименование ZH"</summary>
    public const string NameZhPropertyName = "NameZh";

    /// <summary>
    /// Наименование
    /// </summary>
    private string _nameZh;

    /// <summary>
    /// Наименование
    /// </summary>
    public string NameZh
    {
        get { return _nameZh; }
        set { SetProperty(ref _nameZh, value, NameZhPropertyName); }
    }
    
    /// <summary>
    /// Локализованное наименование
    /// </summary>
   [JsonIgnore]
    public string Name
    {
        // Write-only alias: the getter always returns null so serializers that read it write
        // nothing, while a set stores the value as the Russian name.
        get => null;
        set => NameRu = value;
    }
    
    /// <summary>
    /// Локализованное наименование алгоритма СО, но любое
    /// </summary>
   [XmlIgnore]
   [JsonIgnore]
    public string AnyName
    {
        // Picks one of the three localized names, so the result may be in a language other than
        // the current one.
        get { return LocalizedText.Any(NameRu, NameEn, NameZh); }
    }


    /// <summary>Имя свойства "ID алгоритма СО"</summary>
    public const string IdPropertyName = "Id";
    /// <summary>
    /// ID алгоритма СО
    /// </summary>
    private string _id = Guid.NewGuid().ToString("N");

    /// <summary>
    /// ID алгоритма СО
    /// </summary>
    public string Id
    {
        // A new instance gets a fresh 32-hex-digit id without dashes ("N" format); deserialization
        // overwrites it with the stored id.
        get { return _id; }
        set { SetProperty(ref _id, value, IdPropertyName); }
    }


    /// <summary>Имя свойства "занято. выполняется"</summary>
    public const string IsBusyPropertyName = "IsBusy";
    /// <summary>
    /// Занято. выполняется
    /// </summary>
    private bool _isBusy;

    /// <summary>
    /// Занято. выполняется
    /// </summary>
    [XmlIgnore]
    public bool IsBusy
    {
        // Runtime state only; excluded from XML so a stored procedure never loads as busy.
        get { return _isBusy; }
        set { SetProperty(ref _isBusy, value, IsBusyPropertyName); }
    }

    /// <summary>Имя свойства "Синхронизировано с прибором"</summary>
    public const string IsInstrumentSynchronizedPropertyName = "IsInstrumentSynchronized";
    /// <summary>
    /// Синхронизировано с прибором
    /// </summary>
    private bool _isInstrumentSynchronized;

    /// <summary>
    /// Синхронизировано с прибором
    /// </summary>
    public bool IsInstrumentSynchronized
    {
        // Unlike IsBusy this flag is not XML-ignored, so it is saved and restored with the
        // procedure.
        get { return _isInstrumentSynchronized; }
        set { SetProperty(ref _isInstrumentSynchronized, value, IsInstrumentSynchronizedPropertyName); }
    }
}
