/*
 * Builds default rule definitions from instrument settings. In TSimChina mode it returns one
 * ignore-segment definition per Tik entry when Tik is used, plus one china definition per TSim
 * scan that has a matching id set. Any other mode gets a single classic definition whose main and
 * addition ranges both come from RangeUtils.Tik.
 */
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.ChannelBuilder.RangeClasses;
using Rennodex.A4MSD.ChannelBuilder.RuleDefs;
using Rennodex.A4MSD.Data;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;

namespace Rennodex.A4MSD.ChannelBuilder.Utils
{
    public static class RuleDefsUtils
    {
        /// <summary>
        /// Returns null for null data; otherwise it uses the data's settings and device method.
        /// </summary>
        public static RulesDefinition Default(IMSData data)
        {
            if (data == null)
            {
                return null;
            }
            return Default(data.Settings, data.DeviceMethod);
        }

        public static RulesDefinition Default(A4MSDSettings settings, DeviceMethod deviceMethod = null)
        {
            if (settings.ModeType == ModeType.TSimChina)
            {
                return new RulesDefinition
                {
                    IgnoreSegments = DefaultIgnoreSegmentDef(settings.TSimChinaMode),
                    ChinaRules = DefaultChinaRuleDef(settings, deviceMethod)
                };
            }
            // Every mode other than TSimChina gets the same classic default, regardless of the
            // other settings.
            return Default();
        }
        /// <summary>
        /// Generic so that ignore-segment definitions start with the same ranges as classic ones.
        /// RangeOperation keeps its default value.
        /// </summary>
        public static T DefaultClassicRuleDef<T>() where T : ClassicRuleDef, new()
        {
            var def = new T();

            def.MainRanges = RangeUtils.Tik();
            def.AdditionRanges = RangeUtils.Tik();

            return def;
        }

        public static RulesDefinition Default()
        {
            var def = new RulesDefinition();

            def.ClassicRules = new ClassicRuleDef[] { DefaultClassicRuleDef<ClassicRuleDef>() };
            return def;
        }

        public static ChinaRuleDef[] DefaultChinaRuleDef(A4MSDSettings settings, DeviceMethod deviceMethod = null)
        {
            var tSimChina = settings.TSimChinaMode;

            if (tSimChina == null || tSimChina.Scans.Length == 0)
            {
                return new ChinaRuleDef[0];
            }

            // When no device method is given, one is derived from the settings.
            var method = deviceMethod ?? settings.ToDeviceMethod();

            var list = new List<ChinaRuleDef>();

            // Pairs TSim scans with id sets only up to the shorter list, so 5 scans and 3 id sets
            // give 3 definitions.
            int min = Math.Min(method.MatchingIds.Length, tSimChina.Scans.Length);

            for (int i = 0; i < min; i++)
            {
                list.Add(new ChinaRuleDef
                {
                    Component = ToChinaComponent(tSimChina.Scans[i]),
                    ScanIds = method.MatchingIds[i]
                });
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns null when Tik is unused, which ConvertToBuilderRules treats as having no
        /// ignore-segment rules. Scan numbers start at 1, so a Tik of length 2 gives scan numbers 1
        /// and 2.
        /// </summary>
        public static IgnoreSegmentRuleDef[] DefaultIgnoreSegmentDef(BaseTikMode tikMode)
        {
            if (tikMode == null || !tikMode.UseTik)
            {
                return null;
            }

            var list = new List<IgnoreSegmentRuleDef>();

            for (int i = 0; i < tikMode.Tik.Length; i++)
            {
                var ird = DefaultClassicRuleDef<IgnoreSegmentRuleDef>();

                ird.ScanNumber = i + 1;

                list.Add(ird);
            }

            return list.ToArray();
        }

        /// <summary>
        /// The first mass becomes the component's mass, and SupportMass holds a new array of all
        /// masses, including the first.
        /// </summary>
        public static ChinaComponent ToChinaComponent(TSimChinaScan scan)
        {
            return new ChinaComponent(scan.Masses[0])
            {
                Name = scan.Name,
                RetentionTime = scan.RetentionTime,
                WindowWidth = scan.WindowWidth,
                SupportMass = scan.Masses.ToArray()
            };
        }

        /// <summary>
        /// Returns the same single default MassRange as RangeUtils.Tik.
        /// </summary>
        public static Range[] FullIonCurrent()
        {
            return new Range[] { new MassRange() };
        }
    }
}
