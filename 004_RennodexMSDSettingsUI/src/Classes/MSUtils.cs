/*
 * Extension helpers for scan settings. A private selector picks the settings-file list from the
 * ionization type and polarity. The reset and actualize methods use that list to keep a scan's
 * tune file name pointing at a listed file, falling back to the first file or null. A ToString
 * overload renders an MSDSettings object, its segments and their scans as newline-separated text
 * built from resource format strings, taking defaults from MSConfig for values a segment leaves
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rennodex.MSD.Settings.UI.Properties;
using Rennodex.Controls.Common;

namespace Rennodex.MSD.Settings.UI.Classes
{
    public static class MSUtils
    {
        /// <summary>
        /// Enum.IsDefined returns true only for a named value, so combined flags or out-of-range
        /// casted numbers give false; for a non-enum T it throws ArgumentException.
        /// </summary>
        public static bool IsValidEnumValue<T>(this T value)
        {
            return Enum.IsDefined(typeof(T), value);
        }

        #region settings stuff

        /// <summary>
        /// EI ignores polarity and uses the EI plus list; for any other ionization, Positive
        /// selects the CI plus list and every other polarity the CI minus list.
        /// </summary>
        private static IEnumerable<SettingsFile> GetCollection(TypeIonization typeIonization, Polarity polarity, MSConfig config)
        {
            if (typeIonization == TypeIonization.EI)
                return config.EIPlusFiles;

            return polarity == Polarity.Positive ? config.CIPlusFiles : config.CIMinusFiles;
        }

        /// <summary>
        /// First file of the selected list, or null when the list is empty.
        /// </summary>
        public static SettingsFile GetDefaultSettings(TypeIonization typeIonization, Polarity polarity, MSConfig config)
        {
            return GetCollection(typeIonization, polarity, config).FirstOrDefault();
        }

        /// <summary>
        /// Compares file names with ordinal, case-sensitive string equality.
        /// </summary>
        public static bool IsExists(TypeIonization typeIonization, Polarity polarity, MSConfig config, string settingsFileName)
        {
            return GetCollection(typeIonization, polarity, config).Any(a=>a.FileName==settingsFileName);
        }

        #endregion

        /// <summary>
        /// Does nothing for an undefined ionization value or a config whose settings are not
        /// filled. For EI the scan's polarity is forced to Positive first; a tune file already in
        /// the list is kept, otherwise the first file or null is stored.
        /// </summary>
        public static void ResetScan(this Scan scan, MSConfig config, TypeIonization typeIonization)
        {
            if (!typeIonization.IsValidEnumValue() || !config.SettingsFilled)
                return;

            if (typeIonization == TypeIonization.EI)
            {
                scan.IonPolarity = Polarity.Positive;
            }

            IEnumerable<SettingsFile> collection = GetCollection(typeIonization, scan.IonPolarity, config);
            bool currentFileExists = collection.Any(a => a.FileName == scan.TuneFilename);
            if (!currentFileExists)
            {
                SettingsFile file = collection.FirstOrDefault();
                scan.TuneFilename = ReferenceEquals(file, null) ? null : file.FileName;
            }
        }

        /// <summary>
        /// Same checks as ResetScan but leaves IonPolarity untouched; since EI ignores polarity in
        /// the lookup, the chosen tune file is the same and only the stored polarity differs.
        /// </summary>
        public static void ActualizeScan(this Scan scan, MSConfig config, TypeIonization typeIonization)
        {
            if (!typeIonization.IsValidEnumValue() || !config.SettingsFilled)
                return;

            IEnumerable<SettingsFile> collection = GetCollection(typeIonization, scan.IonPolarity, config);
            bool currentFileExists = collection.Any(a => a.FileName == scan.TuneFilename);
            if (currentFileExists)
                return;

            SettingsFile file = collection.FirstOrDefault();
            scan.TuneFilename = ReferenceEquals(file, null) ? null : file.FileName;
        }

        /// <summary>
        /// Unlike the Scan overload, this always overwrites Settings with the default file, even
        /// when the current one is in the list.
        /// </summary>
        public static void ResetScan(this TSimScan scan, MSConfig config, TypeIonization typeIonization)
        {
            if (!typeIonization.IsValidEnumValue() || !config.SettingsFilled)
                return;

            var file = GetDefaultSettings(typeIonization, scan.IonPolarity, config);
            scan.Settings = ReferenceEquals(file, null) ? null : file.FileName;
        }

        /// <summary>
        /// Keeps Settings when it names a file in the selected list, otherwise replaces it with the
        /// first file or null.
        /// </summary>
        public static void ActualizeScan(this TSimScan scan, MSConfig config, TypeIonization typeIonization)
        {
            if (!typeIonization.IsValidEnumValue() || !config.SettingsFilled)
                return;

            IEnumerable<SettingsFile> collection = GetCollection(typeIonization, scan.IonPolarity, config);
            bool currentFileExists = collection.Any(a => a.FileName == scan.Settings);
            if (currentFileExists)
                return;

            SettingsFile file = collection.FirstOrDefault();
            scan.Settings = ReferenceEquals(file, null) ? null : file.FileName;
        }


        /// <summary>
        /// Output order: general source values, ionization block, direct-input block, then each
        /// segment with its scans. The extra parameters make this an overload distinct from
        /// object.ToString().
        /// </summary>
        public static string ToString
            (this MSDSettings msdSettings, MSConfig config, bool isForAnalytic3)
        {
            string nl = "\n";
            // WindowSetup labels get " = {0}" appended, while ControlPanel strings get only a
            // newline, so their own text decides where the value appears.
            string Eq = " = {0}\n";
            // One converter instance serves every scan, called directly with the M, SL and SW
            // codes and a null culture.
            var converter = new RangeToStringEx();

            string info = String.Empty;

            info += String.Format(Resources.ControlPanel_LengthAnalysis + nl, msdSettings.LengthAnalysis);
            info += String.Format(Resources.ControlPanel_IonSource + nl, msdSettings.IonSource);
            info += String.Format(Resources.ControlPanel_TransferLine + nl, msdSettings.TransferLine);
            info += String.Format(Resources.ControlPanel_CalibrationGas + nl, Helper.ToString(msdSettings.CalibrationGas));

            // An exception anywhere in the ionization or direct-input block appends a fixed
            // fallback sentence with no trailing newline; text added before the exception stays,
            // and the segment part still runs.
            try
            {
                info += String.Format(Resources.WindowSetup_TypeIonization + Eq, MSDEnumConverter.ConvertToString(msdSettings.TypeIonization));
                // Gas reagent lines appear only for CI; flow and entry follow only when the
                // reagent is not Not, and Fitting 1 prints A while any other value prints B.
                if (msdSettings.TypeIonization.Equals(TypeIonization.CI))
                {
                    info += String.Format(Resources.WindowSetup_GasReagent + Eq, MSDEnumConverter.ConvertToString(msdSettings.GasReagent));
                    if (!msdSettings.GasReagent.Equals(GasReagent.Not))
                    {
                        info += String.Format(Resources.WindowSetup_GasReagentFlow + Eq, msdSettings.FlowGasReagent);
                        info += String.Format(Resources.WindowSetup_EnterGasReagent + Eq, msdSettings.Fitting == 1 ? "A" : "B");
                    }
                }
                // Direct input is listed only when it is non-null and both Exists and IsUse are
                // true; any type other than Wire is labelled as Cell.
                if (!ReferenceEquals(msdSettings.DirectInput, null)) if (msdSettings.DirectInput.Exists)
                {
                    DirectInputType inputType = msdSettings.DirectInput.Type;
                    if (msdSettings.DirectInput.IsUse)
                    {
                        info += String.Format(Resources.WindowSetup_UseDirectInput + Eq, (msdSettings.DirectInput.Type == MSD.Settings.DirectInputType.Wire)
                                        ? Rennodex.MSD.Settings.Properties.Resources.DirectInputType_Wire
                                        : Rennodex.MSD.Settings.Properties.Resources.DirectInputType_Cell);

                        // Both headers are computed once for the input type; each isotherm then
                        // adds speed, value and time lines in that order.
                        string name = InputTypeToHeader.ConvertToString(inputType);
                        string key = InputTypeToHeader.ConvertToString(inputType, "speed");

                        foreach (var iso in msdSettings.DirectInput.Isoterms)
                        {
                            info += String.Format(key + Eq, iso.Speed);
                            info += String.Format(name + Eq, iso.Value);
                            info += String.Format(Resources.WindowSetup_DirectTime + Eq, iso.Time);
                        }
                    }
                }
            }
            catch (Exception)
            {
                info += "Тут мог быть текст про прямой ввод";
            }               

            info += String.Format(Resources.ControlPanel_SegmentsCount + nl, msdSettings.Segments.Count);
            // Computed once and passed to GetDefValues for each segment.
            bool isCiMode = msdSettings.TypeIonization == TypeIonization.CI;
            for (int i = 0; i < msdSettings.Segments.Count; i++)
            {
                info += String.Format(Resources.ControlPanel_SegmentsName + nl, msdSettings.Segments[i].Name);
                // Segment numbers are printed 1-based, while scan numbers below are printed from
                // 0.
                info += String.Format(Resources.ControlPanel_SegmentsNumber + nl, i + 1);
                info += String.Format(Resources.ControlPanel_SegmentsBeginTime + nl, msdSettings.Segments[i].BeginTime);
                info += String.Format(Resources.ControlPanel_SegmentsCatodeState + nl, msdSettings.Segments[i].IsCatodeOn ? Helper.On : Helper.Off);

                Segment segment = msdSettings.Segments[i];
                // Defaults fill in Gain and EmissionCurrent only where the segment's own value is
                // null.
                ConverterResult defValues = config.GetDefValues(segment, isCiMode);

                // Both branches print gain and emission current; the non-Analytic3 branch adds the
                // default multiplier voltage between them, never a per-segment value.
                if (isForAnalytic3)
                {
                    info += String.Format(Resources.ControlPanel_SegmentsGain + nl,
                                          msdSettings.Segments[i].Gain ?? defValues.DefGain);

                    info += String.Format(Resources.ControlPanel_SegmentsEmissionCurrent + nl,
                                          msdSettings.Segments[i].EmissionCurrent ??
                                          defValues.DefEmmissionCurrent);
                }
                else
                {
                    info += String.Format(Resources.ControlPanel_SegmentsGain + nl,
                                          msdSettings.Segments[i].Gain ?? defValues.DefGain);

                    info += String.Format(Resources.ControlPanel_MultiplierVoltage + nl, defValues.DefMultiplierVoltage);
                    info += String.Format(Resources.ControlPanel_SegmentsEmissionCurrent + nl, msdSettings.Segments[i].EmissionCurrent ?? defValues.DefEmmissionCurrent);
                }

                // A set XFilter is printed with invariant culture, so with a decimal point
                // regardless of locale; a null one prints the Off text.
                info += String.Format(Resources.ControlPanel_SegmentsXFilter + nl, msdSettings.Segments[i].XFilter.HasValue ? msdSettings.Segments[i].XFilter.Value.ToString(CultureInfo.InvariantCulture) : Helper.Off);
                info += String.Format(Resources.ControlPanel_SegmentsScansCount + nl, msdSettings.Segments[i].Scans.Count);
                
                for (int j = 0; j < msdSettings.Segments[i].Scans.Count; j++)
                {
                    Scan scan = msdSettings.Segments[i].Scans[j];
                    info += String.Format(Resources.ControlPanel_ScanName + nl, scan.Name);
                    info += String.Format(Resources.ControlPanel_ScanNumber + nl, j);
                    // A null or empty tune file name is shown as the current-setup text.
                    info += String.Format(Resources.ControlPanel_FileName + nl, string.IsNullOrEmpty(scan.TuneFilename) ? Resources.ControlPanel_CurrentSetup : scan.TuneFilename);
                    info += String.Format(Resources.ControlPanel_ScanRange + nl, converter.Convert(scan.Range, typeof(string), "M", null));
                    info += String.Format(Resources.ControlPanel_ScanLength + nl, converter.Convert(scan.Range, typeof(string), "SL", null));
                    info += String.Format(Resources.ControlPanel_SimWidth + nl, converter.Convert(scan.Range, typeof(string), "SW", null));
                }
            }

            return info;
        }
    }
}
