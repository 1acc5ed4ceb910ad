/*
 * Holds one sample's analysis settings (passport, project, methods, channels, chromatogram and
 * packet identifiers) and raises a change notification when each one changes. When Owner is an
 * AnalysisTask, Purpose is read from and written to the task, and chromatogram ids are registered
 * against the task's zero-based start channel. When the owning task has a parent scheduler event,
 * that event also supplies the default packet name. Setting InstrumentMethod while IsUpdatingByGui
 * is true loads the stored method XML, writes its analysis time into the passport and merges the
 * method's channels into Channels. Several getters fall back to static defaults or freshly
 * generated GUIDs when nothing has been set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Timers;
using System.Xml.Serialization;

using Analytic4.Model;

using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Log;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;

/// <summary>
/// Информация о пробе
/// Дополнительные поля для сохранения в анализ
/// </summary>
public class AnalysisSampleInfo : NotifyPropertyChanged, IAnalysisSampleInfo, IOwnedItem
{
    /// <summary>
    /// Starts with empty user fields and a dilution of 1, and the Passport setter puts back the
    /// same default when null is assigned, so Passport is never null.
    /// </summary>
    private A4Passport _passport = new() { user_fields = new A4UserFields(), dilution = 1 };
    public static string PassportPropertyName = nameof(Passport);

    private AnalysisChromatogramPurpose _purpose;

    /// <summary>
    /// A GUID in "N" format, 32 hex digits without hyphens; the setter replaces null with a new
    /// GUID instead of storing null.
    /// </summary>
    private string _id = Guid.NewGuid().ToString("N");
    public static string IdPropertyName = nameof(Id);

    private string _project;
    private string _method;
    public string InstrumentMethodPropertyName = nameof(InstrumentMethod);

    private string _instrumentMethod;
    private string _channels;
    private string _calibrationLevel;

    private readonly ObservableCollection<string> _chromatograms = new();

    private bool _isSelected;
    private bool _isLastDateMethod;

    public static string ChromatogramIdPropertyName = nameof(ChromatogramId);

    private Event _logEvent;

    public static string DefaultProject { get; set; }

    public static string DefaultMethod { get; set; }

    public static string DefaultChannels { get; set; }

    /// <summary>
    /// Null whenever Owner is not an AnalysisTask; Purpose and ChromatogramId use this to choose
    /// between the task and local state.
    /// </summary>
    private AnalysisTask AnalysisTask => Owner as AnalysisTask;


    /// <summary>
    /// Получение или установка паспорта
    /// </summary>
    public A4Passport Passport
    {
        get { return _passport; }
        set
        {
            _passport = value ?? new A4Passport
                                {
                                    user_fields = new A4UserFields(),
                                    dilution = 1
                                };

            RaisePropertyChanged(PassportPropertyName);
        }
    }


    public AnalysisChromatogramPurpose Purpose
    {
        get
        {
            // With an owning task, _purpose is bypassed in both directions; the setter raises the
            // notification itself because it does not pass through SetProperty.
            return AnalysisTask != null
                       ? AnalysisTask.Purpose
                       : _purpose;
        }
        set
        {
            if (AnalysisTask != null)
            {
                AnalysisTask.Purpose = value;
                RaisePropertyChanged(nameof(Purpose));
                return;
            }

            SetProperty(ref _purpose, value, nameof(Purpose));
        }
    }

    /// <summary>
    /// Идентификатор секции, связанный с этой пробой
    /// </summary>
    public string Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value ?? Guid.NewGuid().ToString("N"), IdPropertyName); }
    }


    /// <summary>
    /// Получение или установка текущего проекта
    /// </summary>
    public string Project
    {
        get
        {
            // An unset project follows the static DefaultProject, so changing the default changes
            // this value for every instance without its own project, with no change notification.
            return _project ?? DefaultProject;
        }
        set
        {
            SetProperty(ref _project, value, nameof(Project));
        }
    }

    /// <summary>
    /// Получение или установка текущего метода автоматизации
    /// </summary>
    public string Method
    {
        get
        {
            return _method;
        }
        set
        {
            SetProperty(ref _method, value, nameof(Method));
        }
    }


    [XmlIgnore]
    [JsonIgnore]
    public string DynamicMethod { get; set; }


    /// <summary>
    /// Получение или установка текущего метода захроматографа
    /// </summary>
    public string InstrumentMethod
    {
        get
        {
            return _instrumentMethod;
        }
        set
        {
            // Method values are applied only when SetProperty reports a real change and the change
            // came from the GUI; assigning the same name, or updates made with IsUpdatingByGui
            // false, leave the channels and analysis time alone.
            if (SetProperty(ref _instrumentMethod, value, InstrumentMethodPropertyName) &&
                IsUpdatingByGui)
            {
                ApplyInstrumentMethodValues();
            }
        }
    }

    public void ApplyInstrumentMethodValues()
    {
        // Looks the method XML up by name for the active aggregator, then returns quietly if the
        // XML is empty, cannot be turned into a method, or there is no owning task.
        string methodXml = InstrumentMethodStorage.GetMethodXml(Instrument.Aggregator.AggregatorManager.Instance.ActiveAggregator, _instrumentMethod);

        if (string.IsNullOrEmpty(methodXml))
        {
            return;
        }

        InstrumentMethod method = ModeHelper.GetMethod(methodXml);

        if (method == null)
        {
            return;
        }

        if (Owner is not AnalysisTask task)
        {
            return;
        }

        // StartChannel is treated as one-based, so StartChannel 1 reads channel index 0; the
        // callback stores the analysis time in the passport.
        var analysisTime = ModeHelper.GetAnalysisTime(method, task.StartChannel - 1,
                                                         (d) => { Passport.analysis_time = d; });

        ModeHelper.GetChannelsSettings(analysisTime, 0,
                                                      (s) =>
                                                        {
                                                            // Merges the current and the method's channel lists
                                                            // and drops duplicates in first-seen order; for
                                                            // example, current A,B and method B,C give A,B,C.
                                                            // Channels already present are never removed by this
                                                            // merge.
                                                            var currentChannelList = SessionChannel.GetChannelsStr(Channels);
                                                            var methodChannelList = SessionChannel.GetChannelsStr(s);

                                                            var resultChannelList = currentChannelList.Concat(methodChannelList);
                                                            var distinctResultChannelList = resultChannelList.Distinct();

                                                            Channels = SessionChannel.ChannelsToChannelsSettings(distinctResultChannelList);
                                                        }
                                                      );
    }

    /// <summary>
    /// Получение или установка текущего значения каналов
    /// </summary>
    public string Channels
    {
        // Falls back to DefaultChannels while unset, so the merge above can copy the default into
        // _channels as an explicit value.
        get { return _channels ?? DefaultChannels; }
        set { SetProperty(ref _channels, value, nameof(Channels)); }
    }

    /// <summary>
    /// Уровень калибровки
    /// </summary>
    public string CalibrationLevel
    {
        get { return _calibrationLevel; }
        set { SetProperty(ref _calibrationLevel, value, nameof(CalibrationLevel)); }
    }

    /// <summary>
    /// Получение или установка связанного тэга
    /// </summary>
    [XmlIgnore]
    public object Tag { get; set; }

    /// <summary>
    /// Выбран ли этот объект
    /// </summary>
    [XmlIgnore]
    public bool IsSelected
    {
        get { return _isSelected; }
        set { SetProperty(ref _isSelected, value, nameof(IsSelected)); }
    }

    public bool IsLastDateMethod
    {
        get { return _isLastDateMethod; }
        set { SetProperty(ref _isLastDateMethod, value, nameof(IsLastDateMethod)); }
    }

    [XmlIgnore]
    [Browsable(false)]
    [JsonIgnore]
    public ObservableCollection<string> Chromatograms
    {
        get
        {
            return _chromatograms;
        }
    }


    /// <summary>
    /// Получение или установка связанного объекта
    /// </summary>
    [Browsable(false)]
    [XmlIgnore]
    [JsonIgnore]
    public object Owner
    {
        get; set;
    }


    /// <summary>
    /// Получение или установка события, относящегося к этой пробе
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public Event LogEvent
    {
        get
        {
            return _logEvent;
        }
        set
        {
            SetProperty(ref _logEvent, value, nameof(LogEvent));
        }
    }


    /// <summary>
    /// Обновление всех значений
    /// </summary>
    public void UpdateAll()
    {
        // An empty property name is the INotifyPropertyChanged convention for "every property
        // changed", so bound views refresh all values at once.
        RaisePropertyChanged(string.Empty);
    }


    // Дата инжекции
    public const string LastUpDateTimePropertyName = "LastUpDateTime";
    /// <summary>
    /// Defaults to the local time at which the instance was created.
    /// </summary>
    private DateTime _lastUpDateTime = DateTime.Now;

    public DateTime LastUpDateTime
    {
        get
        {
            return _lastUpDateTime;
        }
        set
        {
            SetProperty(ref _lastUpDateTime, value, LastUpDateTimePropertyName);
        }
    }


    // Id хроматограммы
    private int _chromatogramId;

    public int ChromatogramId
    {
        get
        {
            return _chromatogramId;
        }
        set
        {
            // The old id is unregistered before SetProperty and the new one registered after it,
            // so the removal still sees the previous _chromatogramId. Both calls use the current
            // Project, so an id registered under an earlier project is not removed by this step.
            if (AnalysisTask != null)
            {
                CurrentChromatogramHelper.RemoveChromatogramId(AnalysisTask.StartChannel - 1, AnalysisTask.TaskId,
                                                                Project, _chromatogramId);
            }

            SetProperty(ref _chromatogramId, value, ChromatogramIdPropertyName);

            if (AnalysisTask != null)
            {
                CurrentChromatogramHelper.SetChromatogramId(AnalysisTask.StartChannel - 1, AnalysisTask.TaskId,
                                                                Project, _chromatogramId);
            }
        }
    }


    // Id пакета
    public const string PackIdPropertyName = "PackId";
    private int _packId;

    public int PackId
    {
        get
        {
            return _packId;
        }
        set
        {
            SetProperty(ref _packId, value, PackIdPropertyName);
        }
    }


    // Идет обновление физикой или интерфейсом
    public const string IsUpdatingByGuiPropertyName = "IsUpdatingByGui";
    private bool _isUpdatingByGui;

    /// <summary>
    /// Идет обновление физикой или интерфейсом
    /// </summary>
    [XmlIgnore]
    public bool IsUpdatingByGui
    {
        get
        {
            return _isUpdatingByGui;
        }
        set
        {
            SetProperty(ref _isUpdatingByGui, value, IsUpdatingByGuiPropertyName);
        }
    }


    public const string LocalPacketIdPropertyName = "LocalPacketId";
    /// <summary>
    /// Like Id, starts as a fresh "N"-format GUID, and the setter turns null into a new GUID.
    /// </summary>
    private string _localPacketId = Guid.NewGuid().ToString("N");

    [XmlIgnore]
    public string LocalPacketId
    {
        get
        {
            return _localPacketId;
        }
        set
        {
            SetProperty(ref _localPacketId, value ?? Guid.NewGuid().ToString("N"), LocalPacketIdPropertyName);
        }
    }


    public const string LocalPacketNamePropertyName = "LocalPacketName";
    private string _localPacketName;

    /// <summary>
    /// Joins the parent scheduler event's name and the passport's sample name with a comma, so
    /// event "Run" and sample "S1" give "Run,S1". Without an owning task or a parent event it
    /// returns the fixed literal below.
    /// </summary>
    private string GetDefaultPacketName()
    {
        if (Owner is AnalysisTask task)
        {
            SchedulerEvent schedulerEvent = task.GetParent<SchedulerEvent>();
            if (schedulerEvent != null)
            {
                return schedulerEvent.Name + "," + Passport.sample_name;
            }
        }
        return "X3";
    }

    [XmlIgnore]
    public string LocalPacketName
    {
        get
        {
            // Until a name is assigned it is recomputed on every read and follows later changes to
            // the event or sample name; assigning null returns to this computed default.
            return _localPacketName ?? GetDefaultPacketName();
        }
        set
        {
            SetProperty(ref _localPacketName, value, LocalPacketNamePropertyName);
        }
    }


    // пакеты хранения методов дата и имя
    public const string DataPackMethodIdPropertyName = "DataPackMethodId";
    /// <summary>
    /// Null means no data pack method id is assigned.
    /// </summary>
    private int? _dataPackMethodId;

    public int? DataPackMethodId
    {
        get { return _dataPackMethodId; }
        set { SetProperty(ref _dataPackMethodId, value, DataPackMethodIdPropertyName); }
    }
}
