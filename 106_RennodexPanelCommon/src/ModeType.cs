/*
 * Flags for mode XML kinds. Mode, Config, Expert, Ignition and Cooling take bits 0 to 4, so
 * Config|Expert is 6.
 */
using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    [Flags]
    public enum ModeType
    {
        Mode = 1 << 0,
        Config = 1 << 1,
        Expert = 1 << 2,
        Ignition = 1 << 3,
        Cooling = 1 << 4,

        // Other names callers use for the method itself.
        Method = Mode,
        Analysis = Mode,
        Run = Mode,
        UserMode = Mode,
        PanelEdit_Restricted = Mode,
        XmlAfterFirstLine = Mode,
        /// <summary>
        /// 0xffff covers bits 0 to 15, including the five used bits.
        /// </summary>
        All = 0xffff
    }
}
