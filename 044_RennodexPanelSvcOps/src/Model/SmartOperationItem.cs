using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.SvcOps.Model;

/// <summary>
/// Operation SmartOperation item. Atomic unit of Pipe
/// </summary>
[JsonPolymorphic(UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FallBackToNearestAncestor)]
[JsonDerivedType(typeof(ChromatographCommandProcessingItem), "ChromatographCommandProcessingItem")]
[JsonDerivedType(typeof(GetParamValueProcessingItem), "GetParamValueProcessingItem")]
[JsonDerivedType(typeof(SetParamSmartOperationItem), "SetParamSmartOperationItem")]
[JsonDerivedType(typeof(WaitForParamValueSmartOperationItem), "WaitForParamValueSmartOperationItem")]
[JsonDerivedType(typeof(WaitForTimeSmartOperationItem), "WaitForTimeSmartOperationItem")]
[JsonDerivedType(typeof(SetVariablesSmartOperationItem), "SetVariablesSmartOperationItem")]
[JsonDerivedType(typeof(WaitForUserActionSmartOperationItem), "WaitForUserActionSmartOperationItem")]
public abstract class SmartOperationItem : NotifyPropertyChanged, IPluginMetadata
{
    /// <summary>Имя свойства "Активный параметр"</summary>
    public const string IsActivePropertyName = "IsActive";

    /// <inheritdoc />
    protected SmartOperationItem()
    {
    }

    /// <summary>
    /// ID алгоритма СО
    /// </summary>
    public abstract string Id { get; }

    /// <summary>
    /// Локализированное Наименование
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Реализация операции пакетной обработки параметров. 
    /// </summary>
    protected abstract ProcessingResult DoWork();

    /// <inheritdoc />
    public abstract SmartOperationItem CreateInstance();

    /// <summary>
    /// Активный параметр
    /// </summary>
    private bool _isActive = true;

    /// <summary>
    /// Активный параметр
    /// </summary>
    public bool IsActive
    {
        get { return _isActive; }
        set { SetProperty(ref _isActive, value, IsActivePropertyName); }
    }

    /// <summary>Имя свойства "Комментарий"</summary>
    public const string CommentRuPropertyName = "CommentRu";

    /// <summary>
    /// Комментарий
    /// </summary>
    private string _commentRu;

    /// <summary>
    /// Комментарий
    /// </summary>
    public string CommentRu
    {
        get { return _commentRu; }
        set { SetProperty(ref _commentRu, value, CommentRuPropertyName); }
    }


    /// <summary>Имя свойства "Комментарий"</summary>
    public const string CommentEnPropertyName = "CommentEn";

    /// <summary>
    /// Комментарий
    /// </summary>
    private string _commentEn;

    /// <summary>
    /// Комментарий
    /// </summary>
    public string CommentEn
    {
        get { return _commentEn; }
        set { SetProperty(ref _commentEn, value, CommentEnPropertyName); }
    }

    /// <summary>Имя свойства "Комментарий"</summary>
    public const string CommentZhPropertyName = "CommentZh";

    /// <summary>
    /// Комментарий
    /// </summary>
    private string _commentZh;

    /// <summary>
    /// Комментарий
    /// </summary>
    public string CommentZh
    {
        get { return _commentZh; }
        set { SetProperty(ref _commentZh, value, CommentZhPropertyName); }
    }

    /// <summary>
    /// Адаптированный комментарий у выполнения
    /// </summary>
    [JsonIgnore]
    public string Comment
    {
        // Same write-only alias as the procedure name: reads return null, writes go to the Russian
        // comment.
        get => null;
        set { CommentRu = value; }
    }

    /// <summary>
    /// Инициализация
    /// </summary>
    /// <param name="aggregator"></param>
    public void Init(IAggregator aggregator)
    {
        Aggregator = aggregator;
    }

    /// <summary>
    /// Ссылка на Агрегатор
    /// </summary>
    protected IAggregator? Aggregator;

    /// <summary>Имя свойства "Занято. выполняется"</summary>
    public const string IsBusyPropertyName = "IsBusy";

    /// <summary>
    /// Занято. выполняется
    /// </summary>
    private bool _isBusy ;

    /// <summary>
    /// Занято. выполняется
    /// </summary>
    [XmlIgnore]
    public bool IsBusy
    {
        get { return _isBusy; }
        set { SetProperty(ref _isBusy, value, IsBusyPropertyName); }
    }

    /// <summary>
    /// Запускает рабочую последовательность операций
    /// </summary>
    public ProcessingResult Work()
    {
        // Status and Message are cleared first so observers never show the previous run's result
        // while this one is in progress.
        IsBusy = true;
        Status = null;
        Message = null;

        ProcessingResult result;
        try
        {
            // Short pause before every step's work; it adds 10 ms per step to a run.
            Thread.Sleep(10);
            result = DoWork();
        }
        catch (Exception e)
        {
            // Any exception from a step becomes an Error result carrying the exception message, so
            // Work never throws for step failures.
            result = new ProcessingResult(this, ProcessingStatus.Error, e.Message);
        }
        finally
        {
            // Cleared in finally so a failing step cannot leave the item marked busy.
            IsBusy = false;
        }

        // Result is published only after IsBusy is false, Message before Status, so a Status
        // observer can read the matching message.
        Message = result.Message;
        Status = result.Status;

        return result;
    }
    
    /// <summary> Сброс результатов последней операции
    /// </summary>
    public void ResetResult()
    {
        // Null status means "not run", distinct from any ProcessingStatus value.
        Status = null;
        Message = null;
    }

    /// <summary>Имя свойства "Результат"</summary>
    public const string StatusPropertyName = "Status";

    private ProcessingStatus? _status;

    /// <summary>
    /// Результат
    /// </summary>
    [XmlIgnore]
    public ProcessingStatus? Status
    {
        get { return _status; }
        set { SetProperty(ref _status, value, StatusPropertyName); }
    }


    /// <summary>Имя свойства "Сообщение об ошибке"</summary>
    public const string MessagePropertyName = "Message";

    /// <summary>
    /// Сообщение об ошибке
    /// </summary>
    private string _message;
    /// <summary>
    /// Сообщение об ошибке
    /// </summary>
    [XmlIgnore]
    public string Message
    {
        get { return _message; }
        set { SetProperty(ref _message, value, MessagePropertyName); }
    }
}
