/*
 * Stores AutoTune queues as XML files in an AutoTunes folder beside the assembly, and turns them
 * back into queue items. One lazily built serializer reads and writes an ArrayList of settings
 * objects under an "AutoTune" root. Listing names first creates the folder and a template if the
 * folder is missing. It then filters the files by the instrument's ion source and CI support, and
 * translates the names through a tab file. Loading reads the list and builds one queue item for
 * each settings object by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Rennodex.Msd.AutoTune.Helpers;
using Rennodex.Msd.AutoTune.Options;
using Rennodex.Msd.AutoTune.Tunes;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;

namespace Rennodex.Msd.AutoTune
{
    static public class QueueStorage
    {
        private const string FileExtension = ".xml";
        private static readonly Lazy<XmlSerializer> XmlSerializer = new Lazy<XmlSerializer>(() =>
        {
            // Only the settings types listed here can appear as elements of the ArrayList, so a
            // new settings type has to be added here before it can be saved or loaded.
            var extraTypes =
                new[]
                {
                    typeof(FreqSettings),
                    typeof(CoeffsSettings),
                    typeof(GainSettings),
                    typeof(ResolutionSettings),
                    typeof(MassSettings),
                    typeof(IonOffsetSettings),
                    typeof(LensSettings),
                    typeof(IonRatioSettings),
                    typeof(ReportSettings),
                    typeof(SetSettings),
                };
            return new XmlSerializer(typeof(ArrayList), null, extraTypes, new XmlRootAttribute("AutoTune"), null);
        });


        private static string RootPath => Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? throw new InvalidOperationException(),
            "AutoTunes");

        private static IEnumerable<string> Names
        {
            get
            {
                try
                {
                    // A failure while creating the template is only logged, so listing still goes
                    // on with whatever folder exists.
                    CreateTemplate();
                }
                catch (Exception e)
                {
                    Log.Instance.Error(e);
                }

                if (!Directory.Exists(RootPath)) return Enumerable.Empty<string>();
                // Names that start with "." are hidden, which keeps ".template" out of the list.
                // The rest are sorted by name.
                return Directory.EnumerateFiles(RootPath, "*" + FileExtension)
                    .Select(Path.GetFileNameWithoutExtension).Where(s => !s.StartsWith("."))
                    .OrderBy(s => s);
            }
        }

        public static IEnumerable<KeyValuePair<string, string>> GetNames(FlashIonSource ionSource,
            bool hasCi)
        {
            var translator = new Translator(Path.Combine(RootPath, ".translation.tab"));
            foreach (var name in Names)
            {
                // All matching is done on a lowercase copy, and the original name is kept as the
                // key.
                var postfix = name.ToLower();
                switch (ionSource)
                {
                    // EI hides names carrying either marker, CI shows only " #18-2" names, and
                    // Helium shows only " #19-3" names. Any other ion source lists every name. So
                    // "Standard #18-2" is listed only for CI.
                    case FlashIonSource.EI:
                        if (postfix.Contains(" #18-2")) continue;
                        if (postfix.Contains(" #19-3")) continue;
                        break;
                    case FlashIonSource.CI:
                        if (!postfix.Contains(" #18-2")) continue;
                        break;
                    case FlashIonSource.Helium:
                        if (!postfix.Contains(" #19-3")) continue;
                        break;
                }

                // The markers are removed before translation, so "Standard #18-2" is looked up as
                // "standard".
                postfix = postfix.Replace(" #18-2", string.Empty).Replace(" #19-3", string.Empty);
                // Without CI hardware, queues whose names contain "ci+" or "ci-" are hidden.
                if (!hasCi && (postfix.Contains("ci+") || postfix.Contains("ci-"))) continue;
                // The key is the file name used by LoadAsQueueItems, and the value is the
                // translated text, which falls back to the lowercase name.
                yield return new KeyValuePair<string, string>(name, translator[postfix]);
            }

        }

        public static IEnumerable<KeyValuePair<string, string>> GetNames(Communication.Msd? msd)
        {
            // With no instrument, EI and no CI are assumed. If the counters query fails, the list
            // is empty.
            var fic = FlashIonSource.EI;
            var hasCi = false;
            if (msd != null)
            {
                var counters = msd.Flash.QueryCounters(new VacuumCounters());
                if (counters == null) return Enumerable.Empty<KeyValuePair<string, string>>();
                fic = counters.Configuration.IonSource;

                var diagnosticReadable = msd.Diagnostic;
                if (diagnosticReadable != null)
                    hasCi = diagnosticReadable.Vacuum.Config.HasFlag(
                        DiagnosticReadableVacuumConfig.Config2);
            }

            return GetNames(fic, hasCi);
        }

        private static void CreateTemplate()
        {
            // The template is written only when the folder itself is new, so deleting only the
            // template file does not bring it back.
            if (Directory.Exists(RootPath)) return;
            Directory.CreateDirectory(RootPath);

            var template = new ArrayList
            {
                new FreqSettings(),
                new CoeffsSettings(),
                new GainSettings(),
                new ResolutionSettings(),
                new MassSettings(),
                new IonOffsetSettings(true),
            };

            // Adds one LensSettings for each value of LensSettingsType, in the enum's order.
            foreach (var type in (LensSettingsType[]) Enum.GetValues(typeof(LensSettingsType)))
            {
                template.Add(new LensSettings(type));
            }

            template.Add(new IonRatioSettings(true));
            template.Add(new ReportSettings(true));
            template.Add(new SetSettings());

            // FileMode.Create overwrites any existing template file.
            using (var stream = new FileStream(Path.Combine(RootPath, ".template.xml"), FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                XmlSerializer.Value.Serialize(stream, template);
            }
        }

        public static ArrayList? LoadAsQueueSettings(string nameKey)
        {
            // nameKey is a file name without its extension, as returned by GetNames.
            using (var stream = new FileStream(Path.Combine(RootPath, nameKey + FileExtension), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Returns null when the root does not deserialize to an ArrayList.
                return XmlSerializer.Value.Deserialize(stream) as ArrayList;
            }
        }

        public static QueueItem[] LoadAsQueueItems(string nameKey)
        {
            return LoadAsQueueSettings(nameKey)!.Cast<object>().Select(settings =>
            {
                // Creates a QueueItem whose Settings property receives this object, and drops any
                // null results.
                var queueItem = Reflector.CreateAndSetProperty<QueueItem>("Settings", settings);
                return queueItem!;
            }).Where(queueItem => queueItem != null).ToArray();
        }
    }
}
