/*
 * Defines the abstract ModBus parameter and the numeric kinds built on it. ModBusParam carries an
 * address, name, source and comment, each set through SetProperty, and maps to and from proxy
 * objects; it leaves Length, Serialize and the proxy conversions to subclasses. The JSON
 * attributes give System.Text.Json the concrete types it can expect, named by their class names.
 * Each numeric base fixes a Length and implements Serialize by passing a StreamWrapper a getter
 * and a setter for its Value, choosing the encoding from ParamType where there is one. Serialize
 * returns a ModBus error byte.
 */
using Rennodex.DataManager.Helpers;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Analytic.Component;
using Rennodex.ModBusServer.Model.Analytic.Property;
using Rennodex.ModBusServer.Model.Analytic.Report;
using Rennodex.ModBusServer.Model.Panel;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Rennodex.ModBusServer.Model
{
    /// <summary>
    /// Базовый класс для параметра Modbus.
    /// 
    /// !!! Внимание !!!
    /// Не меняйте сигнатуру конструктора и
    /// сигнатуру методов для вызова конструктора.
    /// Они используются в Activator.
    /// ----------------------------------------
    /// </summary>
    [Serializable]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(ModBusPanelParam), nameof(ModBusPanelParam))]
    [JsonDerivedType(typeof(ChromatographCommandParam), nameof(ChromatographCommandParam))]
    [JsonDerivedType(typeof(ModBusStartChannelParam), nameof(ModBusStartChannelParam))]
    [JsonDerivedType(typeof(ModBusChromatogramComponentParam), nameof(ModBusChromatogramComponentParam))]
    [JsonDerivedType(typeof(ModBusChromatogramPropertyParam), nameof(ModBusChromatogramPropertyParam))]
    [JsonDerivedType(typeof(ModBusSampleInfoParam), nameof(ModBusSampleInfoParam))]
    [JsonDerivedType(typeof(SchedulerCommandParam), nameof(SchedulerCommandParam))]
    [JsonDerivedType(typeof(ModBusReportParam), nameof(ModBusReportParam))]
    [JsonDerivedType(typeof(GlobalErrorParam), nameof(GlobalErrorParam))]
    [JsonDerivedType(typeof(SchedulerManagementParam), nameof(SchedulerManagementParam))]

    public abstract class ModBusParam : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Each new parameter gets a fresh Guid in the "N" form: 32 hex digits without hyphens.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The numeric bases set this to 1 for UShortParam and ShortParam, 2 for UIntParam and
        /// IntParam, and 4 for FloatingPointParam and LongParam.
        /// </summary>
        public abstract ushort Length { get; }

        public abstract string Description { get; }

        public abstract string ParamTypeStr { get; }

        /// <summary>
        /// Derived constructors set a default here directly; after construction, changes go through
        /// Name and SetProperty.
        /// </summary>
        protected string _name = "Параметр ModBus"; // только для конструкторов наследников. Снаружи используйте Name

        private ushort _address;
        public ushort Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        public virtual string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _isAddressCorrect;
        /// <summary>
        /// Корректен ли адрес (модуль расширения уже и так проверил что адрес подходит к устройству + нет занятых адресов).
        /// Не учитывается при отправке по Wcf
        /// </summary>
        [XmlIgnore]
        public bool IsAddressCorrect
        {
            get => _isAddressCorrect;
            set => SetProperty(ref _isAddressCorrect, value);
        }

        /// <summary>
        /// These constants let listeners compare PropertyChanged names without writing literal
        /// strings.
        /// </summary>
        public const string SourcePropertyName = nameof(Source);

        private string _source = "";

        /// <summary>
        /// Источник параметра в формате:
        /// [Тип панельного прибора]:[Id панельного прибора]:[Id параметра]
        /// При этом если использовать напрямую ModBus, то "Тип панельного прибора" - "ModBus"
        /// Для CromatoStart: ChromatoStart:Id:ID
        /// 
        /// Свойство IsAddressCorrect - это флаг, который устанавливается серверным вызовом
        /// на основании проверки подходить этот адрес к профилю панельного прибора или нет
        /// </summary>
        public string Source
        {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        public const string CommentPropertyName = nameof(Comment);
        private string _comment;
        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        /// <summary>
        /// Implementations give the wrapper both a getter and a setter for the value, and the
        /// wrapper decides which one to use. The returned byte is a ModBus error code.
        /// </summary>
        public abstract byte Serialize(StreamWrapper wrapper);

        /// <summary>
        /// After CopyTo runs, the four values are assigned directly, so the proxy carries this
        /// object's overridden Length, Description, ParamTypeStr and Name whatever CopyTo did.
        /// </summary>
        protected TProxy FillProxy<TProxy>(TProxy proxy) where TProxy : ModBusParamProxy
        {
            this.CopyTo(proxy);
            proxy.Length = Length;
            proxy.Description = Description;
            proxy.ParamTypeStr = ParamTypeStr;
            proxy.Name = Name;

            return proxy;
        }

        public abstract ModBusParamProxy ToProxy();
        public abstract ModBusParam FromProxy(ModBusParamProxy proxy);

        /// <summary>
        /// Для записи сущности в plugin-сборку
        /// </summary>
        public string PluginId { get => GetType().Name; set { } }

        /// <summary>
        /// Записываемый ли параметр
        /// </summary>
        public virtual bool AcceptsWrite()
        {
            // Parameters are read-only unless a subclass overrides this.
            return false;
        }

        /// <summary>
        /// Имена свойств, при изменении которых параметр считается измененным
        /// </summary>
        public virtual string[] GetFieldNames()
        {
            // Returns null by default, so no field names are listed.
            return null;
        }

        public virtual void Dispose()
        {
        }
    }


    /// <summary>
    /// Параметр с плавающей точкой
    /// </summary>
    [Serializable]
    public abstract class FloatingPointParam : ModBusParam
    {
        /*
         * Длина в словах, один параметр float = 2 слова
         */
        private const ushort ParamLength = 4;

        /// <summary>
        /// Selects which of the four encodings Serialize uses.
        /// </summary>
        private FloatingPointParamType _paramType;
        public FloatingPointParamType ParamType
        {
            get => _paramType;
            set => SetProperty(ref _paramType, value);
        }

        /// <summary>
        /// The length is 4 for every encoding, so a Float setting takes the same length as a Double
        /// one.
        /// </summary>
        public override ushort Length => ParamLength;

        public override byte Serialize(StreamWrapper wrapper)
        {
            byte result = 0;

            // These setters widen the decoded Single or Double back into the double Value.
            var vf = new Action<Single>(f => Value = f);
            var vd = new Action<Double>(f => Value = f);

            switch (ParamType)
            {
                case FloatingPointParamType.Float:
                    // Value is narrowed to Single before encoding, so precision beyond a float's
                    // is lost. The last argument is true only for the Inverse variants.
                    wrapper.AsSingle(() => (Single)Value, vf, false);
                    break;
                case FloatingPointParamType.FloatInverse:
                    wrapper.AsSingle(() => (Single)Value, vf, true);
                    break;
                case FloatingPointParamType.Double:
                    wrapper.AsDouble(() => Value, vd, false);
                    break;
                case FloatingPointParamType.DoubleInverse:
                    wrapper.AsDouble(() => Value, vd, true);
                    break;
                default:
                    // An enum value outside the four cases throws and nothing is encoded.
                    throw new ArgumentOutOfRangeException();
            }

            // result never changes, so this kind always reports 0.
            return result;
        }

        public const string ValuePropertyName = nameof(Value);
        private double _value;
        public double Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public override string ToString()
        {
            return "Floating point parameter";
        }
    }

    /// <summary>
    /// Single-register unsigned parameter whose written values pass through SetValue before they
    /// are stored.
    /// </summary>
    [Serializable]
    public abstract class UShortParam : ModBusParam
    {
        /// <summary>
        /// Длина в словах, один параметр ushort = 1 слово
        /// </summary>
        private const ushort ParamLength = 1;

        public override ushort Length => ParamLength;

        /// <summary>
        /// The type string is fixed here, while the other numeric bases leave ParamTypeStr to their
        /// subclasses.
        /// </summary>
        public override string ParamTypeStr => "UShort";

        public override byte Serialize(StreamWrapper wrapper)
        {
            int result = 0;
            // Writes go through SetValue, so a subclass can refuse a value by returning a nonzero
            // code; that code is captured in result and returned as a byte.
            wrapper.AsUInt16(() => Value, i => result = SetValue(i));
            return (byte)result;
        }

        /// <summary>
        /// Stores a written value and answers its ModBus error code, 0 when it is taken.
        /// </summary>
        protected virtual byte SetValue(ushort value)
        {
            // The base accepts every ushort and stores it unchanged.
            Value = value;
            return 0;
        }

        public const string ValuePropertyName = nameof(Value);
        /// <summary>
        /// The protected field and the virtual Value let subclasses change how the value is stored
        /// or checked.
        /// </summary>
        protected ushort _value;
        public virtual ushort Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public override string ToString()
        {
            return "Unsigned int16 parameter";
        }
    }

    [Serializable]
    public abstract class ShortParam : ModBusParam
    {
        /// <summary>
        /// Длина в словах, один параметр short = 1 слово
        /// </summary>
        private const ushort ParamLength = 1;

        public override ushort Length => ParamLength;

        public override byte Serialize(StreamWrapper wrapper)
        {
            int result = 0;
            // Unlike UShortParam, the setter assigns Value directly and result stays 0, so a write
            // is never refused here.
            wrapper.AsInt16(() => Value, i => Value = i);
            return (byte)result;
        }

        public const string ValuePropertyName = nameof(Value);
        protected short _value;
        public virtual short Value
        {
            get => this._value;
            set => SetProperty(ref this._value, value);
        }

        public override string ToString()
        {
            return "Int16 parameter";
        }
    }

    [Serializable]
    public abstract class UIntParam : ModBusParam
    {
        /// <summary>
        /// Длина в словах, один параметр uint = 2 слова
        /// </summary>
        private const ushort ParamLength = 2;

        public override ushort Length => ParamLength;

        public override byte Serialize(StreamWrapper wrapper)
        {
            int result = 0;
            // As in ShortParam, result is never changed, so 0 is always returned.
            wrapper.AsUInt32(() => Value, i => Value = i);
            return (byte)result;
        }

        public const string ValuePropertyName = nameof(Value);
        private uint _Value;
        public uint Value
        {
            get => _Value;
            set => SetProperty(ref _Value, value);
        }

        public override string ToString()
        {
            return "Unsigned int32 parameter";
        }
    }

    [Serializable]
    public abstract class IntParam : ModBusParam
    {
        /// <summary>
        /// Длина в словах, один параметр int = 2 слова
        /// </summary>
        private const ushort ParamLength = 2;

        public override ushort Length => ParamLength;

        public override byte Serialize(StreamWrapper wrapper)
        {
            int result = 0;
            // The decoded value is stored directly, and 0 is always returned.
            wrapper.AsInt32(() => Value, i => Value = i);
            return (byte)result;
        }

        public const string ValuePropertyName = nameof(Value);
        private int _Value;
        public int Value
        {
            get => _Value;
            set => SetProperty(ref _Value, value);
        }

        public override string ToString()
        {
            return "Int32 parameter";
        }
    }


    /// <summary>
    /// Целочисленный 64-битный параметр
    /// </summary>
    [Serializable]
    public abstract class LongParam : ModBusParam
    {
        /*
         * Длина в словах, один параметр long = 4 слова
         */
        private const ushort ParamLength = 4;

        /// <summary>
        /// Chooses between the normal and the inverted encoding of the 64-bit value.
        /// </summary>
        private LongParamType _paramType;
        public LongParamType ParamType
        {
            get => _paramType;
            set => SetProperty(ref _paramType, value);
        }

        public override ushort Length => ParamLength;

        public override byte Serialize(StreamWrapper wrapper)
        {
            byte result = 0;
            switch (ParamType)
            {
                case LongParamType.Long:
                    // The last argument selects the inverted form and is true only for
                    // LongInverse.
                    wrapper.AsInt64(() => Value, i => Value = i, false);
                    break;
                case LongParamType.LongInverse:
                    wrapper.AsInt64(() => Value, i => Value = i, true);
                    break;
                default:
                    // An unknown enum value throws and nothing is encoded.
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }

        public const string ValuePropertyName = nameof(Value);
        private long _Value;
        public long Value
        {
            get => _Value;
            set => SetProperty(ref _Value, value);
        }

        public override string ToString()
        {
            return "Long parameter";
        }
    }
}
