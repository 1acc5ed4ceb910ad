/*
 * Defines the shared body of addressed command packets: a six-byte MAC address followed by
 * six-wide user name and password fields. One Serialize method works in both directions through
 * the Wrapper getter and setter pairs, reading or writing the three fields in that order.
 * Subclasses supply only the header Id and a cached maximum length.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    public abstract class BaseCommandPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public const string MacAddressPropertyName = nameof(MacAddress);
        byte[] _macAddress;

        public const string UsrNamePropertyName = nameof(UsrName);
        public const string PasswordPropertyName = nameof(Password);

        string _usrName = "admin";
        string _password = "admin";

        public abstract byte Id { get; }
        public abstract byte MaxLength { get; }

        public virtual void Serialize(Wrapper wrapper)
        {
            // The MAC selects the target device; it starts null, and ProcessData assigns it from a
            // search response before sending a ReadConfigurationPacket.
            wrapper.AsBytes(6, () => MacAddress, bytes => MacAddress = bytes);
            wrapper.AsString(6, () => UsrName, s => UsrName = s);
            wrapper.AsString(6, () => Password, s => Password = s);
        }

        public event EventHandler Updated;

        public byte[] MacAddress
        {
            get { return _macAddress; }
            set { SetProperty(ref _macAddress, value, MacAddressPropertyName); }
        }

        public string UsrName
        {
            get { return _usrName; }
            set { SetProperty(ref _usrName, value, UsrNamePropertyName); }
        }
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value, PasswordPropertyName); }
        }
    }
}
