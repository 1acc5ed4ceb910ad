/*
 * Turns the first MSD instrument of an aggregator into an A4ModeConfig: an ordered list of typed
 * items (Device, Msd, Param) whose keys look like text-resource keys and whose arguments are
 * already converted to strings, plus an optional table. GetMsdModeEx finds the instrument and adds
 * its identity. CommonParams then adds the method-wide values and branches on the scan mode.
 * Standard mode walks segments and scans, with a single- or triple-quadrupole layout chosen by
 * MSDType, while mrm and tsim add MRM settings and a component table. Every item goes through the
 * _ extension, which appends to the same config and returns it so calls can chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Helpers;
using Rennodex.Panel.MSD.Model.Mode;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public static class MsdTextModeHelper
    {
        /// <summary>
        /// Returns null when the aggregator is null or holds no IMSDInstrument. Otherwise the
        /// config normally starts with the Instrument item, stops there when the MSD mode is not a
        /// UiMsdMethod, and otherwise carries the full description.
        /// </summary>
        public static A4ModeConfig GetMsdModeEx(this Aggregator aggregator)
        {
            var modeConfig = new A4ModeConfig();
            try
            {
                // A null aggregator short-circuits the whole chain to null. Only the first
                // instrument implementing IMSDInstrument is taken, so any further MSD instrument
                // is ignored.
                var ki = aggregator?
                    .Instruments
                    .Select(i => i.Value)
                    .FirstOrDefault(i => i is IMSDInstrument);

                if (null == ki || !(ki is IMSDInstrument instrument))
                    return null;

                // The pair is found again by reference identity because the first query kept only
                // the value. Its Name and Index form the argument, e.g. Name "MSD" and Index 2
                // give "MSD-2".
                var key = aggregator.Instruments.FirstOrDefault(i => ReferenceEquals(i.Value, instrument));
                modeConfig._("Instrument", key.Key.PluginId, new object[] { $"{key.Key.Name}-{key.Key.Index}" });

                if (!(instrument.MsdMode is UiMsdMethod method))
                    return modeConfig;

                // Everything CommonParams and its callees add runs inside this try, so a throw
                // from GetScanFormat or from the ScanTriple default case ends in the catch below.
                modeConfig.CommonParams(method, instrument);
            }
            catch (Exception error)
            {
                // Items added before the throw stay in the config; the error item is appended
                // after them and that partial config is still returned.
                modeConfig._("Device", "ERROR", new object[] { error });
                EventsLogger.Error(nameof(MsdTextModeHelper), error, "{AA63E3AC-C022-46CE-B99B-A066F2CB06D1}");
            }

            return modeConfig;
        }

        /// <summary>
        /// Maps the scan format byte to a resource suffix; values above 3 throw, and GetMsdModeEx
        /// turns that into an error item.
        /// </summary>
        private static string GetScanFormat(byte scanFormat)
        {
            switch (scanFormat)
            {
                case 0:
                    return "CentroidsProfile";
                case 1:
                    return "Centroids";
                case 2:
                    return "Profile";
                case 3:
                    return "Raw";
                default:
                    throw new ArgumentOutOfRangeException(nameof(scanFormat), $"Неподдерживаемый формат скана: {scanFormat}");
            }
        }

        /// <summary>
        /// Adds the Msd type item, four method parameters, ionization, scan mode and scan format in
        /// that order, then the mode-specific items. Scan mode strings other than standard, mrm and
        /// tsim get nothing more, and mrm on an MSDType outside the four listed cases adds nothing
        /// after scan.format.
        /// </summary>
        private static void CommonParams(this A4ModeConfig modeConfig, UiMsdMethod method, IMSDInstrument ins)
        {
            modeConfig._("Msd", "common", new object[] { $"common.type.{ins.MSDType}" });

            modeConfig._("Param", "common.ion_source_temp", new object[] { method.MsdMethod.IonSourceTemperature });
            modeConfig._("Param", "common.transfer_line_temp", new object[] { method.MsdMethod.TransferLineTemperature });
            modeConfig._("Param", "common.gas_flow", new object[] { method.MsdMethod.CcGasFlow });
            modeConfig._("Param", "common.analysys_time", new object[] { method.MsdMethod.AnalysisTime10us.ToNormalTimeMinutes() });

            // Only ionization code 'C' maps to ci; every other code, not just 'E', is reported as
            // ei.
            modeConfig._("Param", "common.ionization_type", new object[] { method.IonizationType.Code == 'C' ? "common.ionization_type.ci" : "common.ionization_type.ei" });
            // The raw mode string becomes the key suffix, e.g. "mrm" gives "scan.mode.mrm", which
            // is the same string the switch below compares against.
            modeConfig._("Param", "scan.mode", new object[] { $"scan.mode.{method.CurrentScanMode}" });
            modeConfig._("Param", "scan.format", new object[] { $"scan.format.{GetScanFormat(method.MsdMethod.ScanFormat)}" });

            switch (method.CurrentScanMode)
            {
                case "standard":
                    modeConfig.Segments(method, ins);
                    break;
                case "mrm":
                    {
                        switch (ins.MSDType)
                        {
                            // Prototype and Undefined instruments get the single-mass table in mrm
                            // mode; tsim uses that table for every MSDType.
                            case MSDType.Prototype:
                            case MSDType.Undefined:
                                modeConfig.ChinaMethod(method, ins);
                                break;
                            case MSDType.Q3Condor:
                            case MSDType.Q3Aster:
                                modeConfig.Q3Method(method, ins);
                                break;
                        }
                    }
                    break;
                case "tsim":
                    modeConfig.ChinaMethod(method, ins);
                    break;
            }
        }


        /// <summary>
        /// An explicit tune key always wins. Otherwise the name is built from the ionization code
        /// and polarity, e.g. EI with '+' gives "E+", wrapped as "&lt;E+&gt;" for instruments that
        /// are not Rennodex.Panel.MSD.Instrument. Any code other than 'E' gives "C" and any polarity
        /// other than '+' gives "-".
        /// </summary>
        private static string GetDefaultTuneName(MethodScanUi scan, IonizationTypePacket ionizationType, IMSDInstrument msdInstrument)
        {
            var pb = !(msdInstrument is Rennodex.Panel.MSD.Instrument);
            if (!string.IsNullOrEmpty(scan.TuneKey))
                return scan.TuneKey;

            var pol = scan.IonizationPolarity == '+' ? "+" : "-";
            var io = ionizationType.Code == 'E' ? "E" : "C";

            return pb
                ? "<" + io + pol + ">"
                : io + pol;
        }

        /// <summary>
        /// Each segment emits a Device item numbered from 1 followed by its settings, then one
        /// Device item per scan labelled segment/scan, e.g. the second scan of the first segment is
        /// "1/2". A segment with no scans is skipped, but numbering follows the array index, so its
        /// number is left out.
        /// </summary>
        private static void Segments(this A4ModeConfig modeConfig, UiMsdMethod method, IMSDInstrument ins)
        {
            for (var i = 0; i < method.MsdMethod.Segments.Length; i++)
            {
                var segment = method.MsdMethod.Segments[i];
                var scan = segment.Scans.FirstOrDefault();
                if (null == scan)
                    continue;

                // The first scan's tune decides the emission-current fallback for the whole
                // segment.
                var tuneName = !string.IsNullOrEmpty(scan?.TuneKey) ? scan?.TuneKey : GetDefaultTuneName(scan, method.IonizationType, ins);

                modeConfig._("Device", "segment", new object[] { i + 1 });
                // The whole key is lowercased, so ScanType MS1SIM yields "segment.type.ms1sim".
                modeConfig._("Param", "segment.type", new object[] { $"segment.type.{segment.ScanType}".ToLower() });
                modeConfig._("Param", "segment.start_time", new object[] { segment.BeginTime10us.ToNormalTimeMinutes() });
                modeConfig._("Param", "segment.catode", new object[] { segment.IsCatodeOn ? "segment.catode.on" : "segment.catode.off" });
                modeConfig._("Param", "segment.emission_current", new object[] { GetEmissionCurrent(segment.EmissionCurrent, ins, tuneName) });
                modeConfig._("Param", "segment.gain", new object[] { segment.DetectorGain });

                for (var l = 0; l < segment.Scans.Length; l++)
                {
                    var sscan = segment.Scans[l];
                    modeConfig._("Device", "scan", new object[] { $"{i + 1}/{l + 1}" });
                    // MSD types outside these four cases get no mass items for the scan, only the
                    // time and energy added below.
                    switch (ins.MSDType)
                    {
                        case MSDType.Prototype:
                        case MSDType.Undefined:
                            modeConfig.ScanSingle(method, ins, sscan);
                            break;
                        case MSDType.Q3Condor:
                        case MSDType.Q3Aster:
                            modeConfig.ScanTriple(method, ins, sscan, segment.ScanType);
                            break;
                    }
                    modeConfig._("Param", "scan.time", new object[] { sscan.Duration10us.ToNormalTimeSeconds() });
                    modeConfig._("Param", "scan.energy", new object[] { sscan.CollisionEnergy });
                }
            }
        }

        /// <summary>
        /// SIM scans report the Q1 range as its centre and width: Min 100 and Max 102 give width 2
        /// and q1 101. Full scans report the range as the text "Min - Max".
        /// </summary>
        private static void ScanSingle(this A4ModeConfig modeConfig, UiMsdMethod method, IMSDInstrument ins, MethodScanUi scan)
        {
            if (scan.IsSim)
            {
                double windowWidth = scan.MassesQ1.Max - scan.MassesQ1.Min;
                modeConfig._("Param", "scan.q1", new object[] { scan.MassesQ1.Min + (windowWidth / 2) });
                modeConfig._("Param", "scan.windowWidth", new object[] { windowWidth });
            }
            else
            {
                modeConfig._("Param", "scan.q1", new object[] { $"{scan.MassesQ1.Min} - {scan.MassesQ1.Max}" });
            }
        }

        /// <summary>
        /// Each ScanType decides which quadrupole is shown as a range, a single mass or the
        /// ion-source key; any ScanType not listed throws.
        /// </summary>
        private static void ScanTriple(this A4ModeConfig modeConfig, UiMsdMethod method, IMSDInstrument ins, MethodScanUi scan, ScanType scanType)
        {
            switch (scanType)
            {
                case ScanType.MS1Scan:
                    modeConfig._("Param", "scan.q1", new object[] { $"{scan.MassesQ1.Min} - {scan.MassesQ1.Max}" });
                    modeConfig._("Param", "scan.q2", new object[] { "scan.ion_source" });
                    break;
                case ScanType.MS1SIM:
                    {
                        double windowWidth = scan.MassesQ1.Max - scan.MassesQ1.Min;
                        modeConfig._("Param", "scan.q1", new object[] { scan.MassesQ1.Min + (windowWidth / 2) });
                        modeConfig._("Param", "scan.q2", new object[] { "scan.ion_source" });
                        modeConfig._("Param", "scan.windowWidth", new object[] { windowWidth });
                    }
                    break;
                case ScanType.MS2Scan:
                    modeConfig._("Param", "scan.q1", new object[] { "scan.ion_source" });
                    modeConfig._("Param", "scan.q2", new object[] { $"{scan.MassesQ2.Min} - {scan.MassesQ2.Max}" });
                    break;
                case ScanType.MS2SIM:
                    {
                        double windowWidth = scan.MassesQ2.Max - scan.MassesQ2.Min;
                        modeConfig._("Param", "scan.q1", new object[] { "scan.ion_source" });
                        modeConfig._("Param", "scan.q2", new object[] { scan.MassesQ2.Min + windowWidth / 2 });
                        modeConfig._("Param", "scan.windowWidth", new object[] { windowWidth });
                    }
                    break;
                // Product scans report Q1 as a single mass, its Min, together with the Q2 range.
                case ScanType.MS1Product:
                    modeConfig._("Param", "scan.q1.product", new object[] { scan.MassesQ1.Min });
                    modeConfig._("Param", "scan.q2", new object[] { $"{scan.MassesQ2.Min} - {scan.MassesQ2.Max}" });
                    break;
                case ScanType.MS2Precursor:
                    modeConfig._("Param", "scan.q1", new object[] { $"{scan.MassesQ1.Min} - {scan.MassesQ1.Max}" });
                    modeConfig._("Param", "scan.q2.precursor", new object[] { scan.MassesQ2.Min });
                    break;
                // Only the Min of each range is reported, each followed by that quadrupole's
                // resolution.
                case ScanType.ConstantMSMS:
                    modeConfig._("Param", "scan.q1", new object[] { scan.MassesQ1.Min });
                    modeConfig._("Param", "scan.resolution_q1", new object[] { scan.ResolutionQ1 });
                    modeConfig._("Param", "scan.q2", new object[] { scan.MassesQ2.Min });
                    modeConfig._("Param", "scan.resolution_q2", new object[] { scan.ResolutionQ2 });
                    break;
                case ScanType.NeutralLoss:
                    {
                        // The loss is Q1 Min minus Q2 Min, e.g. 300 and 282 give 18; the gain case
                        // below subtracts the other way round.
                        modeConfig._("Param", "scan.neutral_loss", new object[] { scan.MassesQ1.Min - scan.MassesQ2.Min });
                        modeConfig._("Param", "scan.q1", new object[] { $"{scan.MassesQ1.Min} - {scan.MassesQ1.Max}" });
                    }
                    break;
                case ScanType.NeutralGain:
                    {
                        modeConfig._("Param", "scan.neutral_gain", new object[] { scan.MassesQ2.Min - scan.MassesQ1.Min });
                        modeConfig._("Param", "scan.q1", new object[] { $"{scan.MassesQ1.Min} - {scan.MassesQ1.Max}" });
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null);
            }
        }

        /// <summary>
        /// A null source becomes NaN through GetValueOrDefault, so both null and NaN fall back to
        /// the tune's emission current. If GetTune returns null, the result is null.
        /// </summary>
        private static double? GetEmissionCurrent(double? source, IMSDInstrument ins, string tuneName)
        {
            if (!double.IsNaN(source.GetValueOrDefault(double.NaN)))
            {
                return source;
            }

            return ins.GetTune(tuneName)?.EmissionCurrent;
        }

        /// <summary>
        /// Adds the detector settings shared by both table builders. Both call it first, so these
        /// items come before the table. The tune name is resolved as in Segments, with an explicit
        /// key winning, and the scan time is added only when full ion current is on.
        /// </summary>
        private static void MrmMethod(this A4ModeConfig modeConfig, UiMsdMethod method, IMSDInstrument ins)
        {
            var tuneName = string.IsNullOrEmpty(method.MrmScan.Scan?.TuneKey) ? GetDefaultTuneName(method.MrmScan.Scan, method.IonizationType, ins) : method.MrmScan.Scan?.TuneKey;

            // The chain works because _ returns the same config it was given.
            modeConfig
                ._("Param", "segment.catode", new object[] { method.MrmScan.IsCatodeOn ? "segment.catode.on" : "segment.catode.off" })
                ._("Param", "segment.emission_current", new object[] { GetEmissionCurrent(method.MrmScan.EmissionCurrent, ins, tuneName) })
                ._("Param", "segment.gain", new object[] { method.MrmScan.DetectorGain });

            modeConfig._("Param", "mrm.scan_tic", new object[] { method.MrmScan.IsFullIonCurrent ? "Const.Bool.yes" : "Const.Bool.no" });
            if (method.MrmScan.IsFullIonCurrent)
            {
                modeConfig._("Param", "scan.time", new object[] { method.MrmScan.Scan.Duration10us.ToNormalTimeSeconds() });
            }
        }

        /// <summary>
        /// Writes a table whose first row is a header of six fixed columns plus five per scan slot,
        /// sized by the component with the most scans. With at most 2 scans the header has 16
        /// columns, while a component with one scan gets a row of 11 cells, so rows can be shorter
        /// than the header. Only the Max of each mass range is written.
        /// </summary>
        private static void Q3Method(this A4ModeConfig modeConfig, UiMsdMethod method, IMSDInstrument ins)
        {
            modeConfig.MrmMethod(method, ins);

            var header = "name; polarity; retention; windowWidth; cas; formula".Split("; ").ToList();
            // Max throws on an empty component array; that exception also ends in the catch of
            // GetMsdModeEx.
            var mscount = method.MrmScan.Components.Max(c => c.Scans.Length);
            for (int i = 0; i < mscount; i++)
            {
                header.Add($"v_{i + 1}q1");
                header.Add($"v_{i + 1}q2");
                header.Add($"v_{i + 1}q1Resolution");
                header.Add($"v_{i + 1}q2Resolution");
                header.Add($"v_{i + 1}collisionEnergy");
            }

            var rows = new List<string[]>();
            rows.Add(header.ToArray());
            for (int i = 0; i < method.MrmScan.Components.Length; i++)
            {
                var component = method.MrmScan.Components[i];
                // Any polarity other than '+' is written as "-".
                var polarity = component.Polarity == '+' ? "+" : "-";
                // Null text fields become empty strings, and the numbers are formatted by
                // interpolation, which uses the current culture.
                var row = new List<string>() { component.Name ?? "", polarity ?? "", $"{component.RetentionTime}", $"{component.WindowWidth}", component.Cas ?? "", component.Formula ?? "" };
                foreach (var componentScan in component.Scans)
                {
                    row.Add($"{componentScan.MassQ1.Max}");
                    row.Add($"{componentScan.MassQ2.Max}");
                    row.Add($"{componentScan.ResolutionQ1}");
                    row.Add($"{componentScan.ResolutionQ2}");
                    row.Add($"{componentScan.CollisionEnergy}");
                }
                rows.Add(row.ToArray());
            }

            // Assigning replaces any table already set on the config.
            modeConfig.table = rows.ToArray();
        }

        /// <summary>
        /// Same layout as Q3Method, but with one column per scan slot holding the Q1 Max. For
        /// example, three scans give 6 + 3 = 9 header columns.
        /// </summary>
        private static void ChinaMethod(this A4ModeConfig modeConfig, UiMsdMethod method, IMSDInstrument ins)
        {
            modeConfig.MrmMethod(method, ins);

            var header = "name; polarity; retention; windowWidth; cas; formula".Split("; ").ToList();
            var mscount = method.MrmScan.Components.Max(c => c.Scans.Length);
            for (int i = 0; i < mscount; i++)
            {
                header.Add($"v_{i + 1}mass");
            }

            var rows = new List<string[]>();
            rows.Add(header.ToArray());
            for (int i = 0; i < method.MrmScan.Components.Length; i++)
            {
                var component = method.MrmScan.Components[i];
                var polarity = component.Polarity == '+' ? "+" : "-";
                var row = new List<string>() { component.Name ?? "", polarity ?? "", $"{component.RetentionTime}", $"{component.WindowWidth}", component.Cas ?? "", component.Formula ?? "" };
                foreach (var componentScan in component.Scans)
                {
                    row.Add($"{componentScan.MassQ1.Max}");
                }
                rows.Add(row.ToArray());
            }

            modeConfig.table = rows.ToArray();
        }

        /// <summary>
        /// Appends one item and returns the config for chaining. The items array is copied to a
        /// list and back on every call, and a null array starts an empty list. Each argument is
        /// stored through ToString, with a null element becoming an empty string. args itself must
        /// not be null, while a null keyArgs stays null.
        /// </summary>
        private static A4ModeConfig _(this A4ModeConfig modeConfig, string itemType, string key, object[] args, object[] keyArgs = null, string fmt = null)
        {
            var item = new A4ModeConfigItem
            {
                args = args.Select(p => p?.ToString() ?? "").ToArray(),
                fmt = fmt,
                key = key,
                keyArgs = keyArgs?.Select(p => p?.ToString() ?? "").ToArray(),
                type = itemType
            };

            var list = modeConfig.items?.ToList() ?? new List<A4ModeConfigItem>();
            list.Add(item);
            modeConfig.items = list.ToArray();

            return modeConfig;
        }
    }
}
