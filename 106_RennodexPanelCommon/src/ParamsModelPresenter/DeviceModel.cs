using System;
using System.Collections.Generic;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// A device model: the packets it exchanges and its parameters.
    /// </summary>
    public interface IDevice<T>
    {
        IEnumerable<IPacket<T>> Packets { get; }

        FlatParams<T> FlatParams { get; }
    }

    /// <summary>
    /// A device model with its own device id and number, under which its parameters are listed.
    /// </summary>
    public interface INamedDevice<T> : IDevice<T>
    {
        string Id { get; }

        int Number { get; }
    }

    /// <summary>
    /// A device model that takes part in the method: fills its method packets and returns those
    /// to send.
    /// </summary>
    public interface IModeDevice<T>
    {
        IEnumerable<IPacket<T>> TransferMode();
    }

    /// <summary>
    /// Device id of a model class whose objects have no id of their own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceAliasAttribute : Attribute
    {
        public string Alias { get; set; }
    }
}
