using System;
using System.Collections.Generic;

namespace Rennodex.Panel.MelsaNia.Helpers
{
    /// <summary>
    /// Copies values between an owner and a member.
    /// </summary>
    public interface IPropertyMap
    {
        void ToMember();

        void ToOwner();
    }

    /// <summary>
    /// A device model that puts its settings into packets and returns those to send.
    /// </summary>
    public interface IConfigDevice
    {
        IEnumerable<IPacket> TransferConfig();
    }

    /// <summary>
    /// A device model that puts the method into packets and returns those to send.
    /// </summary>
    public interface IModeDevice
    {
        IEnumerable<IPacket> TransferMode();
    }

    /// <summary>
    /// A part of a device (heater, gas channel): the packets it listens to.
    /// </summary>
    public interface IDevicePart : IDisposable
    {
        IEnumerable<IPacket> Packets { get; }

        bool IsReady { get; }
    }

    /// <summary>
    /// A device model: its packets, parts and parameters.
    /// </summary>
    public interface IDevice : IDevicePart, IConfigDevice, IModeDevice
    {
        FlatParams FlatParams { get; }

        IEnumerable<IDevicePart> DeviceParts { get; }
    }

    /// <summary>
    /// A device model with its own device id and number, under which its parameters are listed.
    /// </summary>
    public interface INamedDevice : IDevice
    {
        string Id { get; }

        int Number { get; }
    }
}
