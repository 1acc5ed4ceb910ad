/*
 * Builds the parameter set of one emulated device from its DeviceInfoWrapper and identifies
 * devices by a string id plus an instance number. For each parameter description, the Device
 * constructor creates a Param for the given device number. It seeds the Param's Assigned,
 * Controlled and Measured values with a default of the parameter's type, chosen by its category
 * flags, and stores it in Params. The device's Id is then taken from the first stored parameter.
 * DeviceId supplies value equality so it can key the Devices collection.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Rennodex.Converter;
using Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    public class DeviceId : IEquatable<DeviceId>
    {
        public string Id { get; set; }

        public int Number { get; set; }

        public bool Equals(DeviceId other)
        {
            if (other == null)
                return false;

            // Id comparison is ordinal string equality, so two instances with a null Id and the
            // same Number are equal.
            return Id == other.Id && Number == other.Number;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceId);
        }

        public override int GetHashCode()
        {
            // Equal instances share both Id and Number, so they always produce the same hash. A
            // null Id hashes like an empty string.
            return (Id??string.Empty).GetHashCode() ^ Number.GetHashCode();
        }
    }

    [Serializable]
    public class Device : NotifyPropertyChanged, IIdentifiable<DeviceId>
    {
        private readonly DeviceInfoWrapper _infoWrapper;
        private Params _params = new Params();

        public Device(DeviceInfoWrapper infoWrapper, int number)
        {
            _infoWrapper = infoWrapper;
            foreach (IIdentifiable<Id> paramInfo in infoWrapper.ParamInfos)
            {
                // Keeps the leading characters whose code is above '9' and stops at the first
                // digit or other lower character, e.g. "THR1" gives "THR".
                var paramName = new string(paramInfo.Id.ParamId.TakeWhile(c => c > '9').ToArray());
                var param = new Param(paramInfo.Id.DeviceId, number, paramName, (ParamInfo)paramInfo, null);
                // Program parameters start as a one-element array of the info's Type. Others get
                // that type's default, such as 0 for numbers or null for reference types.
                var value = param.Info is ProgInfo ? Array.CreateInstance(param.Info.Type, 1) : GetDefaultValue(param.Info.Type);
                // A parameter whose category combines flags from both groups below gets Assigned
                // as well as Controlled and Measured.
                if (param.Info.Category.HasFlag(ParamCategory.StaticSet) ||
                    param.Info.Category.HasFlag(ParamCategory.Static) ||
                    param.Info.Category.HasFlag(ParamCategory.StaticSetBool) ||
                    param.Info.Category.HasFlag(ParamCategory.Progarm) ||
                    param.Info.Category.HasFlag(ParamCategory.AnalPreset))
                    param.Assigned = value;
                if (param.Info.Category.HasFlag(ParamCategory.RealTime)||
                    param.Info.Category.HasFlag(ParamCategory.RealTimePlot)||
                    param.Info.Category.HasFlag(ParamCategory.RealTimeBool)||
                    param.Info.Category.HasFlag(ParamCategory.RunTime))
                    param.Controlled = value;
                if (param.Info.Category.HasFlag(ParamCategory.RealTime) ||
                    param.Info.Category.HasFlag(ParamCategory.RealTimePlot) ||
                    param.Info.Category.HasFlag(ParamCategory.RealTimeBool) ||
                    param.Info.Category.HasFlag(ParamCategory.RunTime))
                    param.Measured = value;
                param.Wrong = false;
                // Tag is false for the three categories, which are compared by exact equality
                // rather than as flags. It is also false for any id holding a digit or a character
                // outside 'A'..'z' other than '.'. That range also admits '_' and the few symbols
                // between 'Z' and 'a'.
                param.Tag = param.Info.Category != ParamCategory.DebugReadOnly &&
                            param.Info.Category != ParamCategory.Device &&
                            param.Info.Category != ParamCategory.HardCoded &&
                            param.Id.ParamId.All(c => (c >= 'A' && c <= 'z') || c == '.');
                _params[param.Id] = param;
            }
            // With no parameter descriptions, Id stays null.
            if (_params.Any())
                Id = new DeviceId {Id = _params[0].Id.DeviceId, Number = _params[0].Id.DeviceNumber};
        }

        public static T GetDefaultValue<T>()
        {
            // Builds and compiles an expression tree on every call.
            return Expression.Lambda<Func<T>>(Expression.Default(typeof(T))).Compile().Invoke();
        }

        public static object GetDefaultValue(Type type)
        {
            if (type == null)
                return null;
            // Converting to object boxes value-type defaults, so an int type yields a boxed 0.
            return Expression.Lambda<Func<object>>(Expression.Convert(Expression.Default(type), typeof(object))).Compile().Invoke();
        }

        public Params Params
        {
            get { return _params; }
            set { SetProperty(ref _params, value); }
        }

        public DeviceInfo Info
        {
            get { return _infoWrapper.DeviceInfo; }
        }

        public DeviceId Id { get; private set; }

        public string Name
        {
            get { return _infoWrapper.DeviceInfo.Name; }
        }

        public string FullName
        {
            get { return $"{Name} - {Id.Number}"; }
        }
    }

    [Serializable]
    public class Devices : IndexedObservableCollection<DeviceId, Device> { }
}
