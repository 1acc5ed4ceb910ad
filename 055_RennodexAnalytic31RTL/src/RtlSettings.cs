/*
 * Settings for the RTL extension, declared as a one-calculation setting and bound to the
 * extension's id.
 */
using System;
using Rennodex.Analytic31.Calculation;
using Rennodex.Controls.Common;

namespace Rennodex.Analytic31.RTL
{
    public enum RtlChromatogramType
    {
        Calc = 0
    }

    public class RtlSettings : BaseSettings
    {
        public RtlSettings()
        {
            // Init receives each RtlChromatogramType value with its display-string converter; only
            // Calc exists.
            Init(a => Enums.ConvertToString((Enum) a), Enum.GetValues(typeof(RtlChromatogramType)));
        }

        public override SettingsType SettingsType
        {
            get { return SettingsType.OneCalc; }
        }

        public override string IdCalculation
        {
            get { return RtlExtension.RtlExtensionId; }
        }
    }
}
