using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Rennodex.Msd.Communication.Scanning
{
    /// <summary>
    /// Keys of the newest tune of each ionization: "&lt;E+&gt;", "&lt;E-&gt;", "&lt;C+&gt;", "&lt;C-&gt;".
    /// </summary>
    public static class LastTune
    {
        public static string GetKey(bool isChemical, bool isNegative)
        {
            return "<" + (isChemical ? TuneInfo.ChemicalIonization : TuneInfo.ElectronIonization) + (isNegative ? "-" : "+") + ">";
        }

        public static bool IsKey(string key)
        {
            return key != null && key.Length == 4 && key[0] == '<' && key[3] == '>';
        }

        /// <summary>
        /// For a last-tune key, the tunes of its ionization; for any other key, every tune.
        /// </summary>
        public static Func<KeyValuePair<string, TuneInfo>, bool> GetPredicate(string key)
        {
            if (!IsKey(key)) return pair => true;
            return pair => pair.Value.IonizationType == key[1] && (pair.Value.IonizationPolarity < 0) == (key[2] == '-');
        }
    }

    /// <summary>
    /// The detector's tunes, one XML file each in the instrument's Tunes folder.
    /// </summary>
    public class TuneStorage
    {
        private readonly string _folder;
        private readonly string _instrumentId;

        public TuneStorage(string folder, string instrumentId)
        {
            _folder = folder;
            _instrumentId = instrumentId;
        }

        public string GetFullPath(string name)
        {
            return Path.Combine(_folder, name + ".xml");
        }

        private static Tune Load(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (Tune)new XmlSerializer(typeof(Tune)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Log.Default.Error(ex);
                return null;
            }
        }

        public IEnumerable<KeyValuePair<string, TuneInfo>> TuneInfos
        {
            get
            {
                if (!Directory.Exists(_folder)) yield break;
                foreach (var path in Directory.GetFiles(_folder, "*.xml"))
                {
                    var tune = Load(path);
                    if (tune != null)
                    {
                        yield return new KeyValuePair<string, TuneInfo>(Path.GetFileNameWithoutExtension(path), tune);
                    }
                }
            }
        }

        /// <summary>
        /// The tune of the name, or for a last-tune key the newest of its ionization. When there is none, a default
        /// tune of that ionization if isDefault, else null.
        /// </summary>
        public Tune this[string name, bool isDefault]
        {
            get
            {
                Tune tune = null;
                if (LastTune.IsKey(name))
                {
                    var last = TuneInfos.Where(LastTune.GetPredicate(name)).OrderByDescending(pair => pair.Value.TimeStamp).FirstOrDefault();
                    tune = last.Value as Tune;
                }
                else if (!string.IsNullOrEmpty(name) && File.Exists(GetFullPath(name)))
                {
                    tune = Load(GetFullPath(name));
                }
                if (tune == null && isDefault)
                {
                    tune = new Tune { InstrumentId = _instrumentId };
                    if (LastTune.IsKey(name))
                    {
                        tune.IonizationType = name[1];
                        tune.IonizationPolarity = (sbyte)(name[2] == '-' ? -1 : 1);
                    }
                }
                return tune;
            }
        }

        /// <summary>
        /// Saves the tune under a new name made of its ionization, instrument and time; with isNewTimeStamp the
        /// time is now. Returns the name.
        /// </summary>
        public string Save(Tune tune, bool isNewTimeStamp)
        {
            if (isNewTimeStamp) tune.UpdateTimeStamp();
            if (string.IsNullOrEmpty(tune.InstrumentId)) tune.InstrumentId = _instrumentId;
            var name = tune.GenerateFileName();
            Directory.CreateDirectory(_folder);
            using (var stream = File.Create(GetFullPath(name)))
            {
                new XmlSerializer(typeof(Tune)).Serialize(stream, tune);
            }
            return name;
        }
    }
}
