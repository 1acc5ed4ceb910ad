using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Address of a parameter: device id, device number and parameter id. Two keys with the same
    /// parts are equal, so a key built anew finds the parameter stored under an earlier one.
    /// </summary>
    [Serializable]
    public sealed class Id : IEquatable<Id>
    {
        public Id()
        {
        }

        public Id(string deviceId, int deviceNumber, string paramId)
        {
            DeviceId = deviceId;
            DeviceNumber = deviceNumber;
            ParamId = paramId;
        }

        public string DeviceId { get; set; }

        public int DeviceNumber { get; set; }

        public string ParamId { get; set; }

        public bool Equals(Id other)
        {
            return other != null
                   && DeviceNumber == other.DeviceNumber
                   && string.Equals(DeviceId, other.DeviceId, StringComparison.Ordinal)
                   && string.Equals(ParamId, other.ParamId, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) => Equals(obj as Id);

        public override int GetHashCode() => HashCode.Combine(DeviceId, DeviceNumber, ParamId);

        public override string ToString() => $"{DeviceId}{DeviceNumber}.{ParamId}";
    }
}
