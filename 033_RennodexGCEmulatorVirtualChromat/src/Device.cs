/*
 * Builds an emulated device from its info wrapper. It makes one Param per parameter info, stores
 * them in a collection indexed by param id, and takes the DeviceId from the first of them. The
 * "OKFHPLCPhotoDiodeArrayDetector" id gets a DadGenerator and its params instead of a
 * PeakGenerator. Other devices get a default PeakGenerator only when PeakGenerator.HasSignal
 * accepts the info. CreateParam fills each param's value slots according to its category flags,
 * and DeviceId gives devices value equality so they can act as keys in Devices.
 */
using Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using System.Linq.Expressions;
using System;
using System.Linq;

namespace Rennodex.GCEmulator.VirtualChromatograph;

public class DeviceId : IEquatable<DeviceId>
{
    public string Id { get; set; }
    public int Number { get; set; }

    /// <summary>
    /// Two ids are equal only when both the string and the number match, and null is never equal.
    /// </summary>
    public bool Equals(DeviceId other)
    {
        if (other == null) return false;
        return Id == other.Id && Number == other.Number;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as DeviceId);
    }

    public override int GetHashCode()
    {
        // A null Id hashes as an empty string, so hashing does not throw, and equal ids give equal
        // hashes.
        return (Id ?? string.Empty).GetHashCode() ^ Number.GetHashCode();
    }
}

[Serializable]
public class Device : NotifyPropertyChanged, IIdentifiable<DeviceId>
{
    private readonly DeviceInfoWrapper _infoWrapper;
    private Params _params = new();

    public Device(DeviceInfoWrapper infoWrapper, int number)
    {
        _infoWrapper = infoWrapper;
        foreach (var infoParameter in infoWrapper.ParamInfos)
        {
            var param = CreateParam(infoParameter, number);
            _params[param.Id] = param;
        }

        // With no parameter infos, Id stays null and neither generator is created.
        if (_params.Any())
        {
            Id = new DeviceId
            {
                Id = _params[0].Id.DeviceId,
                Number = _params[0].Id.DeviceNumber
            };
        }

        if (Id != null && Id.Id == "OKFHPLCPhotoDiodeArrayDetector")
        {
            InitDad();
            // The early return means a DAD device never gets a PeakGenerator.
            return;
        }

        if (Id != null && PeakGenerator.HasSignal(infoWrapper)) PeakGenerator = PeakGenerator.CreateDefault(Id.Id, Id.Number);
    }


    public DadGenerator DadGenerator { get; set; }


    public PeakGenerator PeakGenerator { get; set; }

    private void InitDad()
    {
        DadGenerator = DadGenerator.CreateDefault();
        // The callback stores each param the generator supplies, overwriting any param with the
        // same id.
        DadGenerator.UpdateParams(this, p => { _params[p.Id] = p; });
        var samplingFrequency = _params.ToArray().FirstOrDefault(p => p.Id.ParamId == "SamplingFrequency");
        if (samplingFrequency == null) return;
        // Only slots that CreateParam already filled from the category flags get the value 3, so
        // the param keeps the same set of used slots.
        if (samplingFrequency.Assigned != null) samplingFrequency.Assigned = 3;
        if (samplingFrequency.Controlled != null) samplingFrequency.Controlled = 3;
        if (samplingFrequency.Measured != null) samplingFrequency.Measured = 3;
    }

    public static string GetParamId(ParamInfo paramInfo)
    {
        // Keeps leading characters above '9' and stops at the first digit or lower punctuation:
        // "Channel2" gives "Channel", and "THRT" is unchanged.
        return new string(paramInfo.Id.ParamId.TakeWhile(c => c > '9').ToArray());
    }

    public static Param CreateParam(ParamInfo paramInfo, int number)
    {
        var param = new Param(paramInfo.Id.DeviceId, number, GetParamId(paramInfo), paramInfo);
        // Program (ProgInfo) params start as a one-element array of the info type; others start
        // with the type's default, which is null or zero.
        var defaultValue = param.Info is ProgInfo ? Array.CreateInstance(param.Info.Type, 1) : GetDefaultValue(param.Info.Type);
        // Category flags choose the slots. These flags fill Assigned, and the next two checks fill
        // Controlled and Measured, so a param that matches both groups gets all three.
        if (param.Info.Category.HasFlag(ParamCategory.Pressure) ||
            param.Info.Category.HasFlag(ParamCategory.Flow) ||
            param.Info.Category.HasFlag(ParamCategory.HeatingExecute) ||
            param.Info.Category.HasFlag(ParamCategory.PowerExecute) ||
            param.Info.Category.HasFlag(ParamCategory.Level)
           ) param.Assigned = defaultValue;

        if (param.Info.Category.HasFlag(ParamCategory.Temperature) ||
            param.Info.Category.HasFlag(ParamCategory.Frequency) ||
            param.Info.Category.HasFlag(ParamCategory.Detector) ||
            param.Info.Category.HasFlag(ParamCategory.Valve))
            param.Controlled = defaultValue;
        if (param.Info.Category.HasFlag(ParamCategory.Temperature) ||
            param.Info.Category.HasFlag(ParamCategory.Frequency) ||
            param.Info.Category.HasFlag(ParamCategory.Detector) ||
            param.Info.Category.HasFlag(ParamCategory.Valve))
            param.Measured = defaultValue;
        param.Wrong = false;

        // Tag is set only for categories other than exactly Diagnostic, Operator or Unknown, and
        // only for ids made of characters 'A' to 'z' or '.'. That character range also admits [ \
        // ] ^ _ and `.
        param.Tag = param.Info.Category != ParamCategory.Diagnostic &&
                    param.Info.Category != ParamCategory.Operator &&
                    param.Info.Category != ParamCategory.Unknown &&
                    param.Id.ParamId.All(c => (c >= 'A' && c <= 'z') || c == '.');
        return param;
    }

    public static T GetDefaultValue<T>()
    {
        // Compiles Expression.Default, which yields null for reference types and zero for value
        // types.
        return Expression.Lambda<Func<T>>(Expression.Default(typeof(T))).Compile()();
    }

    public static object GetDefaultValue(Type type)
    {
        if (type == null) return null;

        // Same as the generic form, but the value is boxed to object so the type can be chosen at
        // run time.
        return Expression.Lambda<Func<object>>(Expression.Convert(Expression.Default(type), typeof(object))).Compile()();
    }

    public Params Params
    {
        get => _params;
        set => SetProperty(ref _params, value);
    }

    public DeviceInfo Info => _infoWrapper.DeviceInfo;

    public DeviceId Id { get; private set; }

    public string Name => _infoWrapper.DeviceInfo.Name;

    /// <summary>
    /// For example "Name - 2"; this needs Id to be set.
    /// </summary>
    public string FullName => $"{Name} - {Id.Number}";
}

[Serializable]
public class Devices : IndexedObservableCollection<DeviceId, Device>
{
}
