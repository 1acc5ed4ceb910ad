using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace ZensaTia.Peripheral
{
    /// <summary>
    /// The autosampler methods kept by the device.
    /// </summary>
    public class Modes : ObservableCollection<SamplerMode>
    {
    }

    /// <summary>
    /// One autosampler method: the values of the autosampler's method properties, by property name.
    /// </summary>
    public class SamplerMode : NotifyPropertyChanged
    {
        /// <summary>
        /// The parameter types a stored method may hold, for the XML serializer (enum values are kept by their number).
        /// </summary>
        public static readonly Type[] Types =
        {
            typeof(ModeParameter<int>), typeof(ModeParameter<double>),
        };

        private string _name;

        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public ObservableCollection<ModeParameterBase> Items { get; set; } = new ObservableCollection<ModeParameterBase>();
    }

    /// <summary>
    /// A named value shown to the user.
    /// </summary>
    public abstract class ModeParameterBase : NotifyPropertyChanged
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsEnabled { get; set; } = true;

        protected abstract object Value { get; set; }

        /// <summary>
        /// The value converted to T (numbers and enums by their number).
        /// </summary>
        public T GetValue<T>()
        {
            var value = Value;
            if (value is T typed)
            {
                return typed;
            }
            if (value is Enum)
            {
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SetValue<T>(T value)
        {
            Value = value;
            RaisePropertyChanged(nameof(Value));
        }
    }

    /// <summary>
    /// A value kept in the method.
    /// </summary>
    public class ModeParameter<T> : ModeParameterBase
    {
        public T Stored { get; set; }

        [XmlIgnore]
        protected override object Value
        {
            get => Stored;
            set => Stored = value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A setting of the autosampler itself: read from and written to the model; each change is sent.
    /// </summary>
    public class ConfigParameter<T> : ModeParameterBase
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Action _transfer;

        public ConfigParameter(Func<T> getter, Action<T> setter, INotifyPropertyChanged source, Action transfer)
        {
            _getter = getter;
            _setter = setter;
            _transfer = transfer;
            source.PropertyChanged += (s, e) => RaisePropertyChanged(nameof(Value));
        }

        protected override object Value
        {
            get => _getter();
            set
            {
                _setter(typeof(T).IsEnum
                    ? (T)Enum.ToObject(typeof(T), Convert.ToInt64(value, CultureInfo.InvariantCulture))
                    : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
                _transfer();
            }
        }
    }

    /// <summary>
    /// The autosampler settings shown to the user.
    /// </summary>
    public class SamplerConfig : ObservableCollection<ModeParameterBase>
    {
    }

    internal static class ModeHelper
    {
        /// <summary>
        /// The method properties of the autosampler that a method keeps.
        /// </summary>
        private static readonly string[] MethodProperties =
        {
            nameof(Autosampler.SolventAPrewashes), nameof(Autosampler.SolventAPostWashes), nameof(Autosampler.SolventAWashVolume),
            nameof(Autosampler.SolventBPreWashes), nameof(Autosampler.SolventBPostWashes), nameof(Autosampler.SolventBWashVolume),
            nameof(Autosampler.SampleWashes), nameof(Autosampler.SampleWashVolume), nameof(Autosampler.PlungerTimes),
            nameof(Autosampler.PlungerVolume), nameof(Autosampler.ViscosityDelayTime), nameof(Autosampler.PreInjectionDwell),
            nameof(Autosampler.PostInjectionDwell), nameof(Autosampler.InjectionMode), nameof(Autosampler.InjectionSpeed),
            nameof(Autosampler.SampleVolume),
        };

        /// <summary>
        /// The mode takes the autosampler's current method values.
        /// </summary>
        public static void CopyMode(Autosampler autosampler, SamplerMode mode)
        {
            mode.Name ??= mode.Id;
            mode.Items.Clear();
            foreach (var name in MethodProperties)
            {
                var property = typeof(Autosampler).GetProperty(name);
                var parameter = (ModeParameterBase)Activator.CreateInstance(typeof(ModeParameter<>).MakeGenericType(property.PropertyType.IsEnum ? typeof(int) : property.PropertyType));
                parameter.Id = name;
                parameter.Name = name;
                parameter.SetValue(property.GetValue(autosampler));
                mode.Items.Add(parameter);
            }
        }

        /// <summary>
        /// The autosampler takes the mode's values.
        /// </summary>
        public static void ApplyMode(SamplerMode mode, Autosampler autosampler)
        {
            foreach (var parameter in mode.Items)
            {
                var property = typeof(Autosampler).GetProperty(parameter.Id);
                if (property?.CanWrite == true)
                {
                    var method = typeof(ModeParameterBase).GetMethod(nameof(ModeParameterBase.GetValue)).MakeGenericMethod(property.PropertyType);
                    property.SetValue(autosampler, method.Invoke(parameter, null));
                }
            }
        }
    }
}
