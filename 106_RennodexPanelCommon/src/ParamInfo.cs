using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Description of a parameter: its name, device, categories, value type and display format.
    /// Parameters that no description lists get one made from their ids.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(EnumInfo)), XmlInclude(typeof(ProgInfo)), XmlInclude(typeof(RangeInfo))]
    public class ParamInfo : Helpers.IIdentifiable<Id>
    {
        public ParamInfo()
        {
            Id = new Id();
            Device = new DeviceInfo();
        }

        public ParamInfo(string deviceId, string paramId, DeviceInfo device)
        {
            Id = new Id(deviceId, 0, paramId);
            Name = paramId;
            Device = device;
        }

        /// <summary>
        /// Device id and parameter id; the device number is not part of a description.
        /// </summary>
        public Id Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Name as the device firmware gives it.
        /// </summary>
        public string OriginalName { get; set; }

        public DeviceInfo Device { get; set; }

        public ParamCategory Category { get; set; }

        /// <summary>
        /// Value type; null when the description does not say.
        /// </summary>
        [XmlIgnore]
        public Type Type { get; set; }

        /// <summary>
        /// Type as written in a description file: its full name.
        /// </summary>
        [XmlAttribute("Type")]
        public string TypeName
        {
            get => Type?.FullName;
            set => Type = string.IsNullOrEmpty(value) ? null : Type.GetType(value);
        }

        public string Format { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Group the parameter is shown in.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Position among the parameters of its device.
        /// </summary>
        public int OrderNumber { get; set; }

        /// <summary>
        /// A signal whose chromatogram peaks are integrated.
        /// </summary>
        public bool Integrable { get; set; }

        /// <summary>
        /// The parameter's value names its device.
        /// </summary>
        public bool DeviceNameQualifier { get; set; }

        /// <summary>
        /// Made by the panel rather than read from the device.
        /// </summary>
        public bool IsSyntetic { get; set; }

        /// <summary>
        /// A placeholder description.
        /// </summary>
        public bool IsDummy { get; set; }
    }

    /// <summary>
    /// Parameter whose value is an index into a list of names.
    /// </summary>
    [Serializable]
    public class EnumInfo : ParamInfo
    {
        public EnumInfo()
        {
        }

        public EnumInfo(string deviceId, string paramId, DeviceInfo device) : base(deviceId, paramId, device)
        {
        }

        /// <summary>
        /// Copies the description of another enum parameter; the name lists are set by the caller.
        /// </summary>
        public EnumInfo(EnumInfo source) : base(source.Id.DeviceId, source.Id.ParamId, source.Device)
        {
            Name = source.Name;
            Category = source.Category;
            Type = source.Type;
            Format = source.Format;
            Comment = source.Comment;
        }

        public List<string> Names { get; set; } = new List<string>();

        public List<string> OriginalNames { get; set; } = new List<string>();

        /// <summary>
        /// Extra text per value, by value index.
        /// </summary>
        public List<string> Adds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Parameter whose value is a program: a list of numbers read in steps.
    /// </summary>
    [Serializable]
    public class ProgInfo : ParamInfo
    {
        public ProgInfo()
        {
        }

        public ProgInfo(string deviceId, string paramId, DeviceInfo device) : base(deviceId, paramId, device)
        {
        }

        /// <summary>
        /// Names of the values of one program step.
        /// </summary>
        public List<string> Names { get; set; } = new List<string>();

        public ParamRange Range { get; set; }

        public ParamRange Range1 { get; set; }

        public ParamRange Range2 { get; set; }
    }

    /// <summary>
    /// Parameter whose value lies between two bounds.
    /// </summary>
    [Serializable]
    public class RangeInfo : ParamInfo
    {
        public RangeInfo()
        {
        }

        public RangeInfo(string deviceId, string paramId, DeviceInfo device) : base(deviceId, paramId, device)
        {
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }

    /// <summary>
    /// Bounds of a program value.
    /// </summary>
    [Serializable]
    public class ParamRange
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }
}
