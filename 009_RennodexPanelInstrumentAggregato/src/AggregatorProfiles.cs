/*
 * Keeps an in-memory list of profiles in step with the .apf files in one folder, and holds a
 * PanelStorage read from manager.settings in that folder. Load deserializes each profile file,
 * replaces the entry with the same Id in place, adds new ones, deletes files that fail to
 * deserialize, and drops listed profiles that no file matched. Save writes a profile under a name
 * built from its Name and Id, then deletes other files in that folder ending in the same Id, so a
 * rename leaves one file. Enumeration and CollectionChanged pass straight through to the
 * underlying ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class AggregatorProfiles : IEnumerable<AggregatorProfile>, INotifyCollectionChanged
    {
        private readonly string _profilesFolder;
        const string ProfileExtension = ".apf";
        readonly ObservableCollection<AggregatorProfile> _profiles = new();
        readonly System.Threading.Timer _loadTimer;

        const string SettingsFileName = "manager.settings";

        public AggregatorProfiles(string profilesFolder)
        {
            _profilesFolder = profilesFolder;
            if (!Directory.Exists(_profilesFolder))
            {
                Directory.CreateDirectory(_profilesFolder);
            }

            Load();

            try
            {
                // A null result or any read error leaves a fresh, empty PanelStorage.
                Storage = Serializer.DeserializeFromFile<PanelStorage>( 
                    Path.Combine(profilesFolder, SettingsFileName)) ?? new PanelStorage();
            }
            catch (Exception)
            {
                Storage = new PanelStorage();
            }
        }

        void ProfileFileChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            // ReSharper disable once RedundantArgumentDefaultValue
            _loadTimer.Change(1000, 0);
        }

        public void Load()
        {
            lock (_profiles)
            {
                if (!Directory.Exists(_profilesFolder))
                {
                    Directory.CreateDirectory(_profilesFolder);
                }

                // A snapshot of the current list; each profile matched by a file is struck off,
                // and the leftovers are removed at the end. With A and B in memory and files for A
                // and C, A is replaced, C is added and B is removed.
                var unloaded = _profiles.ToList();

                foreach (string file in Directory.EnumerateFiles(_profilesFolder, "*" + ProfileExtension))
                {
                    try
                    {
                        AggregatorProfile profile = Serializer.DeserializeFromFile<AggregatorProfile>(file);
                        profile.LastUsingDate = new FileInfo(file).LastWriteTimeUtc;

                        var found = _profiles.FirstOrDefault(p => p.Id == profile.Id);
                        if (found != null)
                        {
                            unloaded.Remove(found);
                            int pos = _profiles.IndexOf(found);
                            // Replacing by index keeps the profile's position, and observers see a
                            // Replace rather than a remove and an add.
                            _profiles[pos] = profile;
                        }
                        else
                        {
                            _profiles.Add(profile);
                        }
                    }
                    catch (IOException)
                    {
                        // A file that cannot be opened or read (locked, or removed meanwhile) is
                        // skipped and kept for a later load.
                    }
                    catch (Exception)
                    {
                        // Any other failure is logged and the file is deleted; a failed delete is
                        // ignored.
                        EventsLogger.Error(this, new Exception("Сломался при загрузке " + file + ". Удаляю."), "{bd482b27-09bb-4213-8484-a28689061956}");
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }

                foreach (var p in unloaded)
                {
                    _profiles.Remove(p);
                }
            }
        }

        public AggregatorProfile ReloadProfile(AggregatorProfile profile)
        {
            try
            {
                // Takes the first profile file whose path contains the Id, ignoring case. With no
                // such file, the profile passed in comes back unchanged.
                string file =
                    Directory.EnumerateFiles(_profilesFolder, "*" + ProfileExtension)
                        .FirstOrDefault(f => f.IndexOf(profile.Id, StringComparison.InvariantCultureIgnoreCase) >= 0);

                if (file == null)
                {
                    return profile;
                }

                // A profile not in the list gives -1; the reloaded copy is still returned but the
                // list is left as it was.
                var pos = _profiles.IndexOf(profile);

                AggregatorProfile res = Serializer.DeserializeFromFile<AggregatorProfile>(file);
                if (pos >= 0)
                {
                    _profiles[pos] = res;
                }
                return res;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{A7659B3A-92AE-4582-B651-6C0054AA7C09}");
            }

            // On any error the error is logged and the original profile is returned.
            return profile;
        }

        public PanelStorage Storage { get; private set; }

        public AggregatorProfile Add(AggregatorProfile profile = null)
        {
            // With no argument, a new profile with a fresh Id is added; nothing is written to disk
            // until Save.
            profile = profile ?? new AggregatorProfile();
            _profiles.Add(profile);
            return profile;
        }

        public void Remove(AggregatorProfile profile)
        {
            _profiles.Remove(profile);
            try
            {
                // The file name comes from the profile's current Name and Id; any failure to
                // delete is ignored.
                File.Delete(ProfileToFileName(_profilesFolder, profile));
            }
            catch
            {
            }
        }

        public void Replace(AggregatorProfile old, AggregatorProfile @new)
        {
            var i = _profiles.IndexOf(old);
            _profiles.RemoveAt(i);
            _profiles.Insert(i, @new);
        }

        internal void SaveProfiles()
        {
            Directory.CreateDirectory(_profilesFolder);

            // The list is copied first, so changes to it during saving do not break the loop.
            var profiles = _profiles.ToArray();
            foreach (var profile in profiles)
            {
                Save(profile);
            }
        }

        public void SaveSettings()
        {
            Serializer.SerializeToFile(Storage, Path.Combine(_profilesFolder, SettingsFileName));
        }

        public event Action<AggregatorProfile> OnProfileSaved;

        public void Save(AggregatorProfile profile, string subFolder = null)
        {
            // A subFolder is placed under the profiles folder; null or empty means the profiles
            // folder itself.
            string folder = string.IsNullOrEmpty(subFolder) ? _profilesFolder : Path.Combine(_profilesFolder, subFolder);

            if (profile == null)
            {
                return;
            }

            string fileName = ProfileToFileName(folder, profile);
            profile.Storage.RaiseSaving();

            Serializer.SerializeToFile(profile, fileName);

            OnProfileSaved?.Invoke(profile);

            // This runs after the write, so a file left under an older Name of the same profile is
            // removed.
            ClearDuplicates(folder, profile);
        }

        public IEnumerator<AggregatorProfile> GetEnumerator()
        {
            return _profiles.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { _profiles.CollectionChanged += value; }
            remove { _profiles.CollectionChanged -= value; }
        }

        public static string ProfileToFileName(string profilesFolder, AggregatorProfile profile)
        {
            return Path.Combine(profilesFolder, CorrectFileName(profile.Name + "." + profile.Id)) + ProfileExtension;
        }

        static string CorrectFileName(string fileName)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        static void ClearDuplicates(string profilesFolder, AggregatorProfile profile)
        {
            try
            {
                // The pattern "*Id.apf" matches the file just written as well as older names. Both
                // paths are built from the same folder string, so the plain string comparison
                // excludes the current file.
                var items = Directory.EnumerateFiles(profilesFolder, "*" + profile.Id + ProfileExtension)
                    .Where(d => d != ProfileToFileName(profilesFolder, profile));
                foreach (var file in items)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch 
                    {
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error("AggregatorProfile", e, "{B5C28862-F3FF-4E89-A4D1-4319E324B6A0}");
            }
        }

        static void CleanRemoteItems(string profilesFolder)
        {
            // Does nothing unless CommandLine.Main is set; otherwise it deletes each .apf file
            // whose profile has IsRemote set, and skips files that fail to load.
            if (!CommandLine.Main)
            {
                return;
            }
            
            try
            {
                foreach (string file in Directory.EnumerateFiles(profilesFolder, "*.apf"))
                {
                    try
                    {
                        var profile = Serializer.DeserializeFromFile<AggregatorProfile>(file);
                        if (profile.IsRemote)
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error("AggregatorProfile", e, "{97474606-90BD-4F65-81FF-196F75F680F5}");
            }
        }

        public AggregatorProfile this[string profile]
        {
            get
            {
                // Looks up a profile by Id; no match gives null.
                return
                    this.FirstOrDefault(
                        p => p.Id == profile);
            }
        }
    }
}
