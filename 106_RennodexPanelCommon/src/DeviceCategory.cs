/*
 * Flag set of device categories. Each named category has its own bit from 0 to 18, Undefined is 0,
 * and the later names are aliases that share those values.
 */
using System;
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    [TypeConverter(typeof(ResourceEnumConverter))]
    [Flags]
    public enum DeviceCategory
    {
        New = 1 << 0,
        Chromatograph = 1 << 1,
        Board = 1 << 2,
        Channel = 1 << 3,       
        Thermostat = 1 << 4,
        Sampler = 1 << 5,
        TransferLine = 1 << 6,
        Pump = 1 << 7,
        Valve = 1 << 8,
        SValve = 1 << 9,
        Inlet = 1 << 10,
        Column = 1<< 11,
        Oven = 1 << 12,
        Gas = 1 << 13,
        AuxGas =1 << 14,
        Methanizer = 1 << 15,
        Detector = 1 << 16,
        ExternalDetector = 1 << 17,
        Auxiliary = 1 << 18,
        /// <summary>
        /// No category: a device the parameter descriptions do not list.
        /// </summary>
        Undefined = 0,

        // Other names the plugins use.
        Unknown = Undefined,
        Other = Undefined,
        Composite = Undefined,
        Simple = Undefined,
        RENNODEX = Undefined,
        /// <summary>
        /// Aliases share a number with another member, so Enum.ToString may return either name for
        /// the same value.
        /// </summary>
        Instrument = Chromatograph,
        System = Chromatograph,
        ASLoader = Sampler,
        Autosampler = Sampler,
        Controller = Auxiliary,
        /// <summary>
        /// 0xFFFFF sets bits 0 to 19, which covers every category bit. Because Undefined is 0,
        /// HasFlag(Undefined) is true for any value, so test for it with == instead.
        /// </summary>
        All = 0xFFFFF
    }
}
