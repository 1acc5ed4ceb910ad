/*
 * Declares the plain data shapes of an analysis record: the sample passport with its analyst,
 * sample, dose volume, dilution, environment corrections and attached standards, plus method
 * identity, user fields, peaks with their computed metrics, integrator process settings and
 * integration events. None of these classes has behaviour, and every member is an auto-property.
 * Most numbers and flags are nullable, so an unset value stays distinct from zero or false. The
 * peak, process and standard lists each pair a values array with an A4Extra.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    /// <summary>
    /// Информация о методе
    /// </summary>
    public class A4Passport
    {
        /// <summary>
        /// Тип дозатора
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.InjectionType)]
        public string injection_type
        {
            get;
            set;
        }

        /// <summary>
        /// Аналитик
        /// </summary>
        public string analyst
        {
            get;
            set;
        }

        /// <summary>
        /// Дата проведения, ticks
        /// </summary>
        public double? analysis_time
        {
            // A nullable double, so a missing analysis time stays null instead of becoming zero
            // ticks.
            get;
            set;
        }

        /// <summary>
        /// Наименование пробы
        /// </summary>
        public string sample_name
        {
            get;
            set;
        }

        /// <summary>
        /// Расположение
        /// </summary>
        public string sampling_place
        {
            get;
            set;
        }

        /// <summary>
        /// Время отбора пробы, ticks
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.Date)]
        public string sampling_date
        {
            // Stored as a string marked with the Date script type, while analysis_time above is a
            // nullable number, so the two times are held in different forms.
            get;
            set;
        }

        /// <summary>
        /// Value              - объем дозы
        /// delta.delta        - допустимое отклонение
        /// delta.units        - единица
        /// </summary>
        public DeltaValue volume
        {
            get;
            set;
        }

        /// <summary>
        /// Возможные значения: “micro-litres”, “mili-litres”, …
        /// </summary>
        public string volume_units
        {
            get;
            set;
        }

        /// <summary>
        /// Коэффициент разведения 
        /// </summary>
        public double? dilution
        {
            // Null when no dilution factor was given, which the type keeps apart from a factor of
            // 0.
            get;
            set;
        }

        /// <summary>
        /// Примечание
        /// </summary>
        public string comment
        {
            get;
            set;
        }

        /// <summary>
        /// Лаборатория
        /// </summary>
        public string laboratory_name {
            get;
            set;
        }

        /// <summary>
        /// Номер протокола
        /// </summary>
        public string protocol_number { 
            get;
            set;
        }

        /// <summary>
        /// Фоновое давление, которое учитывалось при сборке прибора. Коррекция аналитика
        /// </summary>
        public double? manual_pressure {
            // Same names as the manual corrections in A4Environment, and nullable there too;
            // nothing in either class links the two copies.
            get; 
            set; 
        }

        /// <summary>
        /// Фоновая температура, которая учитывалась при сборке прибора. Коррекция аналитика
        /// </summary>
        public double? manual_temperature
        {
            get; 
            set; 
        }

        public string barcode
        {
            get;
            set;
        }

        /// <summary>
        /// Three states: null when the flag was never set, otherwise true or false.
        /// </summary>
        public bool? is_reject
        {
            get;
            set;
        }

        /// <summary>
        /// Набор компонентов для проекции на хромотограмму
        /// </summary>
        public A4PassportComponents standarts
        {
            // Null when the passport carries no standards; otherwise its values array lists the
            // components.
            get; 
            set;
        }

        public A4UserFields user_fields
        {
            get;
            set;
        }

        public A4PlanSource plan_source
        { get; set; }

        /// <summary>
        /// A plain bool, unlike the other flags here, so an unset value reads as false, never null.
        /// </summary>
        public bool have_msd
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Информация о методе
    /// </summary>
    public class A4MethodInfo
    {
        /// <summary>
        /// An int cannot hold null, so an id that was never assigned reads as 0; the same holds for
        /// version below.
        /// </summary>
        [NotNullAttr]
        public int id
        {
            get;
            set;
        }

        public string gradlevel_id
        {
            get;
            set;
        }

        [NotNullAttr]
        public int version
        {
            get;
            set;
        }

        /// <summary>
        /// The version date is a string marked with the Date script type and, like id and version,
        /// with NotNullAttr.
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.Date), NotNullAttr]
        public string date_version
        {
            get;
            set;
        }
    }

    public class A4UserFields
    {
        public string column
        {
            get;
            set;
        }

        /// <summary>
        /// Typed as object, so any shape can be assigned and the compiler checks none of it;
        /// readers must cast or inspect it.
        /// </summary>
        public object values
        {
            get;
            set;
        }
    }

    public class A4PassportComponents
    {

        /// <summary>
        /// Null when no standard components are attached.
        /// </summary>
        public A4PassportComponent[] values
        {
            get;
            set;
        }

        public A4Extra extra
        {
            get;
            set;
        }
    }

    public class A4PassportComponent
    {
        public string name
        {
            get;
            set;
        }

        /// <summary>
        /// Информация о концентрации компонента
        /// </summary>
        public A4Concentration concentration
        {
            get;
            set;
        }

        /// <summary>
        /// Указывает для каких датчиков (детекторов) производить детектирование. 
        /// Тоже поле присутствует в полях компонента (ref: Entity/a4_component/(component registry).
        /// Детектороу относится например, массовый детектор.
        /// </summary>
        public A4DetectorInfo detector_info {
            // Uses the same A4DetectorInfo type that A4IntegrationEvent holds in detectorInfo.
            get;
            set;
        }

        public A4Extra extra {
            get;
            set;
        }
    }

    public class A4Peaks
    {
        public A4Peak[] values {
            get;
            set;
        }

        public A4Extra extra {
            get;
            set;
        }
    }

    public class A4Peak
    {
        public string id
        {
            get;
            set;
        }

        /// <summary>
        /// The peak refers to its component and its channel only through these string ids.
        /// </summary>
        public string component_id
        {
            get;
            set;
        }

        public string channel_id
        {
            get;
            set;
        }

        /// <summary>
        /// Null when it was never recorded whether the peak points were edited.
        /// </summary>
        public bool? is_points_edited 
        {
            get; 
            set;
        }

        public A4PeakPoints points
        {
            get; 
            set;
        }

        public A4PeakCalculation calculation
        {
            get;
            set;
        }

        public A4Extra extra
        {
            get; 
            set;
        }
    }

    /// <summary>
    /// Every metric is nullable, so one that was not computed stays null rather than 0.
    /// </summary>
    public class A4PeakCalculation
    {
        public string group
        {
            get;
            set;
        }

        public double? time {
            get;
            set;
        }

        public double? index
        {
            get;
            set;
        }

        /// <summary>
        /// The polygon is an array of Point values and is null when none is set.
        /// </summary>
        public Point[] ai_polygon
        {
            get;
            set;
        }

        public double? area { get;
            set;
        }

        /// <summary>
        /// Stored apart from area, as height_percent is from height; nothing in this class keeps a
        /// percent consistent with its absolute figure.
        /// </summary>
        public double? area_percent
        {
            get;
            set;
        }

        public double? height
        {
            get;
            set;
        }

        public double? height_percent
        {
            get;
            set;
        }

        /// <summary>
        /// Both concentrations use DeltaValue, which pairs a value with its deviation and units, as
        /// the passport volume does.
        /// </summary>
        public DeltaValue pre_concentration
        {
            get;
            set;
        }

        public DeltaValue concentration
        {
            get;
            set;
        }

        public double? accuracy {
            get;
            set;
        }

        public double? accuracy_percent
        {
            get;
            set;
        }

        public double? calibration_accuracy
        {
            get; 
            set;
        }

        public double? calibration_accuracy_percent
        {
            get;
            set;
        }

        public DeltaValue volume
        {
            get;
            set;
        }

        public double? plates
        {
            get;
            set;
        }

        public double? plates_per_meter
        {
            get;
            set;
        }

        public double? resolution {
            get;
            set;
        }

        public double? asymmetry
        {
            get;
            set;
        }

        public double? width
        {
            get;
            set;
        }

        public double? signal_noise
        {
            get;
            set;
        }

        public double? retention_factor
        {
            get;
            set;
        }

        /// <summary>
        /// Marked with the MsdIdentificationStatus script type but stored as a plain string, so any
        /// text can be assigned.
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.MsdIdentificationStatus)]
        public string msd_identification_status
        {
            get;
            set;
        }

        public A4Extra extra
        {
            get;
            set;
        }
    }

    public class A4Processes
    {
        public A4ProcessInfo[] values
        {
            get;
            set;
        }

        public A4Extra extra
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Конфигурирует процесс (процессы) а какие интеграторс в хроматограмме
    /// </summary>
    public class A4ProcessInfo : IA4ProcessInfo, IIdItem
    {
        /// <summary>
        /// Идентификатор integrator-а. 
        /// Например для OpenLAB - "3363BA1B-FC74-4369-B2D2-F7048BF7EC7F"
        /// </summary>
        public string id
        {
            get;
            set;
        }

        /// <summary>
        /// If not is_on - skip
        /// </summary>
        public bool? is_on
        {
            // Nullable, so besides on and off the flag has a third, null state that each reader
            // has to handle.
            get;
            set;
        }

        /// <summary>
        /// Параметры конфигурации процесса
        /// </summary>
        public dynamic settings
        {
            // dynamic defers member lookup to run time, so any settings object can be assigned and
            // a wrong member name fails only when it is accessed.
            get;
            set;
        }

        /// <summary>
        /// Параметры конфигурации процесса для отчета
        /// </summary>
        public dynamic report_settings
        {
            // A separate dynamic object, so report options are stored apart from the processing
            // settings.
            get;
            set;
        }
    }


    /// <summary>
    /// An event is a time, a type string and a value, optionally tied to a detector; every field
    /// may be null.
    /// </summary>
    public class A4IntegrationEvent
    {
        public double? time
        {
            get;
            set;
        }

        /// <summary>
        /// The event kind is free text, and this class enforces no set of values.
        /// </summary>
        public string type
        {
            get;
            set;
        }

        public double? value
        {
            get;
            set;
        }
        public A4DetectorInfo detectorInfo
        {
            get;
            set;
        }
    }
}
