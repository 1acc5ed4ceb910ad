/*
 * Holds one scan's name, retention time, window width, polarity, settings file reference and
 * parallel mass and length arrays, and raises a property change event when they are assigned. The
 * Mass and Length setters keep both arrays the same size by padding with the last value or
 * truncating. When either array is missing or empty, they fall back to a single pair. Save and
 * Load write and read a self-sized block: a fixed part followed by the mass/length pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace Rennodex.MSD.Settings
{
  [Serializable]
    public class TSimScan : INotifyPropertyChanged
    {
        /// <summary>
        /// These are the names the setters raise; TSim compares against IonPolarityStr to decide
        /// when to clear the settings file.
        /// </summary>
        public const string RetentionTimeStr = "RetentionTime";
        public const string WindowWidthStr = "WindowWidth";
        public const string IonPolarityStr = "IonPolarity";
        private const byte Version = 1;

        private string _name;
        #region Name

        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        #endregion

        #region RetentionTime

        private double _retentionTime;

        public double RetentionTime
        {
            get => _retentionTime;

            set
            {
                _retentionTime = value;
                OnPropertyChanged(RetentionTimeStr);
            }
        }

        #endregion

        #region StartTime

        public double StartTime
        {
            // The window is centred on the retention time and clamped at zero. RetentionTime 1.0
            // with WindowWidth 0.5 gives 0.75, and RetentionTime 0.1 gives 0.
            get => Math.Max(RetentionTime - WindowWidth / 2, 0);
        }

        #endregion

        #region MSDScan
        private Scan _msdScan;

        public Scan MSDScan
        {
            get => _msdScan;

            set => _msdScan = value;
        }

        #endregion
        
        #region MSDScans
        private List<Scan> _mSDScans;
        
        public List<Scan> MSDScans
        {
            get => _mSDScans;
            
            set => _mSDScans = value;
        }

        #endregion


        private double _windowWidth;
        #region WindowWidth

        public double WindowWidth
        {
            get => _windowWidth;

            set
            {
                _windowWidth = value;
                OnPropertyChanged(WindowWidthStr);
            }
        }

        #endregion

        private double[] _mass;
        #region Mass

        public double[] Mass
        {
            get => _mass;
            
            set
            {
                _mass = value;
                CorrectMassLength(true);
                OnPropertyChanged("Mass");
            }
        }

        #endregion

        private double[] _length;
        #region Length

        public double[] Length
        {
            get => _length;
            
            set
            {
                _length = value;
                CorrectMassLength(false);
                OnPropertyChanged("Length");
            }
        }
        #endregion
        private Polarity _ionPolarity = Polarity.Positive;
        #region IonPolarity

        public Polarity IonPolarity
        {
            get => _ionPolarity;

            set
            {
                // Same-value assignments raise no event, so TSim does not clear the settings file
                // for them.
                if (_ionPolarity == value) 
                    return;

                _ionPolarity = value;
                OnPropertyChanged(IonPolarityStr);
            }
        }

        #endregion

        private string _settings;
        #region Settings
        
        public string Settings
        {
            get => _settings;

            set
            {
                _settings = value;
                OnPropertyChanged("Settings");
            }
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// [NonSerialized] keeps subscribers, such as an owning TSim, out of binary serialization
        /// of the scan.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler prev, temp;
                do
                {
                    prev = _propertyChanged;
                    PropertyChangedEventHandler next = (PropertyChangedEventHandler)Delegate.Combine(prev, value);
                    // Lock-free update: the new delegate is stored only if the field still holds
                    // the one it was built from; otherwise another thread changed it and the loop
                    // retries.
                    temp = Interlocked.CompareExchange(ref _propertyChanged, next, prev);
                } while (prev != temp);
            }

            remove
            {
                PropertyChangedEventHandler prev, temp;
                do
                {
                    prev = _propertyChanged;
                    PropertyChangedEventHandler next = (PropertyChangedEventHandler)Delegate.Remove(prev, value);
                    temp = Interlocked.CompareExchange(ref _propertyChanged, next, prev);
                } while (prev != temp);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a concurrent remove cannot null the field between the check and
            // the call.
            var handler = _propertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// This is the number of usable pairs: the shorter array's length, or 0 when either array
        /// is null.
        /// </summary>
        public int MassesCount =>
            !ReferenceEquals(_mass, null) && !ReferenceEquals(_length, null) ? Math.Min(_mass.Length, _length.Length) : 0;

        #region TSimScan()

        public TSimScan()
        {
            // With no arrays yet this gives Mass {50} and Length {0.1}; the events reach no one,
            // since nothing has subscribed.
            InitMasses();
            WindowWidth = 0.5;
        }

        #endregion

        #region InitMasses()

        private void InitMasses()
        {
            // Runs only when no pair is usable. A missing array gets its default, and an existing
            // one is cut, or padded with zero, to one element: Mass {10, 20} with Length null
            // becomes Mass {10} and Length {0.1}.
            if (MassesCount == 0)
            {
                if (ReferenceEquals(_mass, null))
                    _mass = new double[] {50};
                else
                    Array.Resize(ref _mass, 1);

                if (ReferenceEquals(_length, null))
                    _length = new double[] {0.1};
                else
                    Array.Resize(ref _length, 1);

                OnPropertyChanged("Mass");
                OnPropertyChanged("Length");
            }
        }

        #endregion

        #region GetNewArray(double[] oldArray, int newSize)

        private double[] GetNewArray(double[] oldArray, int newSize)
        {
            int oldSize = oldArray.Length;
            double lastElement = 0;
            bool needCorrectLastElements = false;
            // Growing repeats the old last element, an empty array grows with zeros, and shrinking
            // truncates: {0.1, 0.2} resized to 4 gives {0.1, 0.2, 0.2, 0.2}.
            if (newSize > oldSize && oldSize > 0)
            {
                lastElement = oldArray.Last();
                needCorrectLastElements = true;
            }
            Array.Resize(ref oldArray, newSize);
            if (needCorrectLastElements)
            {
                for (int i = oldSize; i < newSize; i++)
                {
                    oldArray[i] = lastElement;
                }
            }
            return oldArray;
        }

        #endregion

        #region CorrectMassLength(bool mass)

        private void CorrectMassLength(bool mass)
        {
            // InitMasses runs first, so assigning null or an empty array to one property also cuts
            // the other to one element.
            InitMasses();
            if (mass)
            {
                // After Mass changes, Length follows its count: Mass {50, 60, 70} with Length
                // {0.1} gives Length {0.1, 0.1, 0.1}.
                if(_length.Length != _mass.Length)
                {
                    Length = GetNewArray(_length, _mass.Length);
                }
            }
            else
            {
                // After Length changes, a single length is spread over all masses; any other count
                // makes Mass follow, so Length {0.1, 0.2} with three masses cuts Mass to its first
                // two. The nested setter then finds equal sizes and stops.
                if(_length.Length == 1 && _mass.Length != _length.Length)
                {
                    Length = GetNewArray(_length, _mass.Length);
                }
                else if(_mass.Length != _length.Length)
                {
                    Mass = GetNewArray(_mass, _length.Length);
                }
            }
        }

        #endregion
        #region WriteMetadata(Stream stream, long position, int size, int fixedSize)

        private void WriteMetadata(Stream stream, long position, int size, int fixedSize)
        {
            long oldPosition = stream.Position;
            stream.Position = position;
            stream.WriteInt(size);
            stream.WriteInt(fixedSize);
            stream.Position = oldPosition;
        }

        #endregion

        #region Save(Stream stream)

        public int Save(Stream stream)
        {
            int size, fixedSize;
            long sizePos;

            size = 0;
            sizePos = stream.Position;
            size += stream.WriteInt(0);
            size += stream.WriteInt(0);
            size += stream.WriteUByte(Version);
            // A string is written as a 4-byte character count followed by two bytes per character;
            // a null or empty Settings writes only the zero count.
            size += stream.WriteString(Name ?? string.Empty);
            size += stream.WriteDouble(RetentionTime);
            size += stream.WriteDouble(WindowWidth);
            size += stream.WriteUByte((byte)IonPolarity);
            size += stream.WriteString(Settings);

            // Recording the fixed-part end lets Load jump straight to the pair count even if it
            // reads different fixed fields than were written.
            fixedSize = size;
            // masses
            int cnt = MassesCount;
            size += stream.WriteInt(cnt);
            // Pairs are interleaved at 16 bytes each, and only MassesCount pairs are written, so
            // extra elements of a longer array are not saved.
            for (int i = 0; i < cnt; i++)
            {
                size += stream.WriteDouble(_mass[i]);
                size += stream.WriteDouble(_length[i]);
            }

            WriteMetadata(stream, sizePos, size, fixedSize);

            return size;
        }

        #endregion

        #region Load(Stream stream)

        public void Load(Stream stream)
        {
            long position = stream.Position;
            int size = stream.ReadInt();
            // TSim.Load uses the same bounds: the block, header included, must hold its two ints
            // and fit between its start and the stream end.
            if (!size.In(8, stream.Length - stream.Position + 4))
            {
                stream.Position = position;
                return;
            }

            int fixedSize = stream.ReadInt();
            // ReSharper disable once UnusedVariable
            byte version = stream.ReadUByte();
            if (!fixedSize.In(8, size))
            {
                stream.Position = position;
                return;
            }

            Name = stream.ReadString();
            RetentionTime = stream.ReadDouble();
            WindowWidth = stream.ReadDouble();
            // The polarity byte goes through MSDSettings.GetEnumValue, with Positive passed as the
            // default.
            IonPolarity = MSDSettings.GetEnumValue(typeof(Polarity), (int)stream.ReadUByte(), Polarity.Positive);
            Settings = stream.ReadString() ?? string.Empty;

            if (stream.Position != position + fixedSize)
            {
                stream.Position = position + fixedSize;
            }

            int cnt = stream.ReadInt();
            // Each pair takes 16 bytes, so a count above remaining bytes / 16 cannot fit and
            // becomes 0.
            if (!cnt.In(0, (stream.Length - stream.Position) / 16))
            {
                cnt = 0;
            }
            // The fields are set directly and bypass the setters, so there is no size correction
            // and no event; a count of 0 leaves both arrays empty rather than restoring the
            // defaults.
            _mass = new double[cnt];
            _length = new double[cnt];

            for (int i = 0; i < cnt; i++)
            {
                _mass[i] = stream.ReadDouble();
                _length[i] = stream.ReadDouble();
            }

            if (stream.Position != position + size)
            {
                stream.Position = position + size;
            }
        }

        #endregion

        #region ResetSettings()

        public void ResetSettings()
        {
            Settings = string.Empty;
        }

        #endregion
    }
}
