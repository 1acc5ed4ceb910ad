/*
 * Keeps an ordered list of scans plus a few segment-wide values, and writes or reads them as one
 * self-sized binary block. Collection and property events drive two reactions. A scan added after
 * another copies its neighbour's polarity, settings, window width and lengths, and a polarity
 * change clears that scan's settings file. The _loading flag, set by Load and by BeginUpdate,
 * turns both reactions off so restored data stays as read. CorrectSettings and the TypeIonization
 * setter clear settings references that no longer match the ionization mode or polarity.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public class TSim : BaseSegment
    {
        private const byte Version = 1;

        /// <summary>
        /// Read by both event handlers; while true, added scans are not filled from a neighbour and
        /// polarity changes do not clear settings.
        /// </summary>
        private bool _loading;

        #region Scans

        private ObservableCollection<TSimScan> _scans;

        public ObservableCollection<TSimScan> Scans
        {
            get => _scans;

            private set => _scans = value;
        }

        #endregion

        #region Settings filters

        /// <summary>
        /// Settings usable in EI mode are files tagged EIPlus or Common. All three filters are
        /// lazy, so they see the collection's contents at each enumeration.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<SettingsFile> GetNormalSettings(System.Collections.Generic.IEnumerable<SettingsFile> settingsFiles)
        {
            return settingsFiles.Where(a => a.Type == SettingsType.EIPlus || a.Type == SettingsType.Common);
        }
        
        public static System.Collections.Generic.IEnumerable<SettingsFile> GetPlusSettings(System.Collections.Generic.IEnumerable<SettingsFile> settingsFiles)
        {
            return settingsFiles.Where(a => a.Type == SettingsType.CIPlus || a.Type == SettingsType.Common);
        }
        
        public static System.Collections.Generic.IEnumerable<SettingsFile> GetMinusSettings(System.Collections.Generic.IEnumerable<SettingsFile> settingsFiles)
        {
            return settingsFiles.Where(a => a.Type == SettingsType.CIMinus || a.Type == SettingsType.Common);
        }
        #endregion

        #region TypeIonization

        /// <summary>
        /// Gets or sets the type ionization.
        /// </summary>
        /// <value>The type ionization.</value>
        public TypeIonization TypeIonization
        {
            get => _typeIonization;

            set
            {
                if (_typeIonization == value)
                    return;

                // Assigning the current mode does nothing; a real change clears every scan's
                // settings file before the new mode is stored, and this is not guarded by
                // _loading.
                ResetAllScansSettings();

                _typeIonization = value;
                OnPropertyChanged("TypeIonization");
            }
        }

        private TypeIonization _typeIonization = TypeIonization.EI;

        private void ResetAllScansSettings()
        {
            foreach (var scan in Scans)
            {
                scan.Settings = string.Empty;
            }
        }

        #endregion

        #region TSim()

        public TSim()
        {
            Scans = new ObservableCollection<TSimScan>();
            Scans.CollectionChanged += Scans_CollectionChanged;
        }

        #endregion

        #region BeginUpdate()

        /// <summary>
        /// There is no nesting count: one EndUpdate, or the end of a Load, turns suppression off
        /// however many BeginUpdate calls came before.
        /// </summary>
        public void BeginUpdate()
        {
            _loading = true;
        }

        #endregion

        #region EndUpdate()

        public void EndUpdate()
        {
            _loading = false;
        }

        #endregion

        #region Scans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)

        private void Scans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Subscription runs before the _loading check, so scans added during Load still get
            // the polarity handler.
            Subscribe(e.NewItems ?? e.OldItems, e.Action);
            if (_loading) return;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var newScans = e.NewItems.Cast<TSimScan>();
                // Only the first added item's position picks the source scan. Adding a fourth scan
                // copies from Scans[2]; a scan inserted at index 0 has no previous scan and gets
                // nothing.
                var selected = newScans.FirstOrDefault();
                if (ReferenceEquals(selected, null)) return;
                var selectedIndex = Scans.IndexOf(selected);
                var prewScanIndex = selectedIndex - 1;
                if (prewScanIndex < 0) return;
                var prew = Scans[prewScanIndex];
                foreach (var newScan in newScans)
                {
                    // IonPolarity is copied first because its change fires scan_PropertyChanged,
                    // which clears Settings; copying Settings afterwards keeps the neighbour's
                    // file. Assigning Length also runs the scan's mass/length size correction.
                    newScan.IonPolarity = prew.IonPolarity;
                    newScan.Settings = prew.Settings;
                    newScan.WindowWidth = prew.WindowWidth;
                    newScan.Length = prew.Length;
                }
            }
        }

        #endregion

        #region Subscribe(IList items, NotifyCollectionChangedAction action)

        private void Subscribe(IList items, NotifyCollectionChangedAction action)
        {
            if (ReferenceEquals(items, null)) return;
            foreach (var item in items)
            {
                var scan = item as TSimScan;
                if (ReferenceEquals(scan, null))
                {
                    continue;
                }
                // Detaching first keeps a scan from being subscribed twice; the handler is
                // reattached only for Add, so any other action that carries items leaves them
                // detached.
                scan.PropertyChanged -= scan_PropertyChanged;
                if (action == NotifyCollectionChangedAction.Add) scan.PropertyChanged += scan_PropertyChanged;
            }
        }

        #endregion

        #region scan_PropertyChanged(object o, PropertyChangedEventArgs e)

        private void scan_PropertyChanged(object o, PropertyChangedEventArgs e)
        {
            if (_loading) return;
            switch (e.PropertyName)
            {
                // The setup list depends on polarity (see Helper.GetSetupList), so the chosen
                // settings file is cleared. Other property names are ignored.
                case TSimScan.IonPolarityStr:
                    ((TSimScan)o).ResetSettings();
                    break;
            }
        }

        #endregion

        public bool Loading => _loading;

        #region WriteMetadata(Stream stream, long position, int size, int fixedSize)

        protected void WriteMetadata(Stream stream, long position, int size, int fixedSize)
        {
            long oldPosition = stream.Position;
            stream.Position = position;
            stream.WriteInt(size);
            stream.WriteInt(fixedSize);
            stream.Position = oldPosition;
        }
        
        #endregion

        #region Save(Stream stream)

        public virtual int Save(Stream stream)
        {
            int size, fixedSize;
            long sizePos;

            size = 0;
            sizePos = stream.Position;
            // Two placeholder ints for total size and fixed-part size; WriteMetadata seeks back
            // and fills them in, so the stream must be seekable.
            size += stream.WriteInt(0);
            size += stream.WriteInt(0);
            size += stream.WriteUByte(Version);
            size += stream.WriteBool(IsCatodeOn);
            size += stream.WriteDouble(XFilter);
            size += stream.WriteInt(EmissionCurrent);
            size += stream.WriteDouble(Gain);
            // Whichever overloads apply, the fixed part comes to 4+4+1+1+8+4+8 = 30 bytes.
            fixedSize = size;
            size += stream.WriteInt(Scans.Count);
            // Each scan writes its own self-sized block and returns its length, so size ends as
            // the byte count of the whole block.
            size += Scans.Sum(simScan => simScan.Save(stream));

            WriteMetadata(stream, sizePos, size, fixedSize);
            return size;
        }

        #endregion

        #region Load(Stream stream)

        public virtual void Load(Stream stream)
        {
            // On any early return below, the list stays empty and the stream is rewound to where
            // this block began.
            _loading = true;
            Scans.Clear();
            long position = stream.Position;
            int size = stream.ReadInt();
            // The size counts the whole block, header included, so it must be at least 8 and no
            // more than the bytes from block start to stream end; the +4 adds back the int just
            // read. A stream of 100 bytes with the block at 20 allows at most 80.
            if (!size.In(8, stream.Length - stream.Position + 4))
            {
                stream.Position = position;
                _loading = false;
                return;
            }

            int fixedSize = stream.ReadInt();
            // The fixed part must also hold the 8 header bytes and cannot exceed the block.
            if (!fixedSize.In(8, size))
            {
                stream.Position = position;
                _loading = false;
                return;
            }

            // ReSharper disable once UnusedVariable
            byte version = stream.ReadUByte();
            IsCatodeOn = stream.ReadBool();
            XFilter = stream.ReadDoubleQ();
            EmissionCurrent = stream.ReadIntQ();
            Gain = stream.ReadDoubleQ();

            // Jumping to the recorded fixed-part end lets the scan count be found even if the
            // fixed fields written differ from those read here.
            if (stream.Position != position + fixedSize)
            {
                stream.Position = position + fixedSize;
            }

            int scansCount = stream.ReadInt();
            // Each scan block is at least 8 bytes, so a count above remaining bytes / 8 cannot fit
            // and becomes 0; 40 bytes left allows at most 5.
            if (!scansCount.In(0, (stream.Length - stream.Position) / 8))
            {
                scansCount = 0;
            }
            for (int i = 0; i < scansCount; i++)
            {
                var simScan = new TSimScan();
                // Each scan is loaded before it is added, so no handler is attached yet when its
                // IonPolarity is set.
                simScan.Load(stream);
                Scans.Add(simScan);
            }

            // Skips trailing bytes so the next reader starts right after this block.
            if (stream.Position != position + size)
            {
                stream.Position = position + size;
            }

            _loading = false;
        }

        #endregion

        private void CheckScan(TSimScan scan, System.Collections.Generic.IEnumerable<SettingsFile> settingsFiles)
        {
            // A scan keeps its settings only if some file's FileName equals the stored string
            // exactly; otherwise Settings becomes empty.
            if (settingsFiles.Any(a => a.FileName == scan.Settings))
                return;
            scan.ResetSettings();
        }

        #region CorrectSettings(TypeIonization typeIonization, ObservableCollection<SettingsFile> settingsFiles)

        public void CorrectSettings(TypeIonization typeIonization, ObservableCollection<SettingsFile> settingsFiles)
        {
            var normalSettings = GetNormalSettings(settingsFiles);
            var plusSettings = GetPlusSettings(settingsFiles);
            var minusSettings = GetMinusSettings(settingsFiles);
            foreach (var scan in Scans)
            {
                // In EI mode polarity is ignored; otherwise the list is chosen by polarity, and a
                // scan whose polarity is neither Positive nor Negative is left unchanged.
                if (typeIonization == TypeIonization.EI)
                    CheckScan(scan, normalSettings);
                else if (scan.IonPolarity == Polarity.Positive)
                    CheckScan(scan, plusSettings);
                else if (scan.IonPolarity== Polarity.Negative)
                    CheckScan(scan, minusSettings);
            }
        }

        #endregion
    }
}
