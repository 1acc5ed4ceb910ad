/*
 * Holds the shared mass-spectrometer configuration, notifies bindings when it changes and hands
 * device-specific work to injected callbacks. Most properties raise PropertyChanged only when the
 * value differs, but SettingsFilled raises it on every set. The four settings-file arrays stay
 * null until FillSettings builds them, sets SettingsFilled and then fires SettingsFilesUpdated.
 * Default-value lookups turn a segment, scan or TSim mode into a ScanParam for Converter, and fall
 * back to an all-NaN ConverterResult when no converter is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Model.Classes
{
   public class MSConfig : INotifyPropertyChanged
   {
      /// <summary>
      /// Property names are public constants, so listeners can compare them with
      /// PropertyChangedEventArgs.PropertyName.
      /// </summary>
      public const string SessionTimeStr                   = "SessionTime";
      private      double _sessionTime;
      public const string DirectInputPresentStr = "DirectInputPresent";
      private      bool _directInputPresent;
      public const string DirectInputTypeStr = "DirectInputType";
      private      int _directInputType;
      public const string ChemicalIonisationPresentStr = "ChemicalIonisationPresent";
      private      bool _chemicalIonisationPresent;
      private      bool _adminMode;
      private      bool              _settingsFilled;

      public double SessionTime
      {
         get => _sessionTime;
         set
         {
            // This is exact equality, so assigning the same number skips notification. NaN never
            // equals itself, so assigning NaN notifies every time.
            if (_sessionTime == value)
            {
               return;
            }

            _sessionTime = value;
            OnPropertyChanged(SessionTimeStr);
         }
      }

      public bool DirectInputPresent
      {
         get => _directInputPresent;
         set
         {
            if (_directInputPresent == value)
            {
               return;
            }

            _directInputPresent = value;
            OnPropertyChanged(DirectInputPresentStr);
         }
      }

      public int DirectInputType
      {
         get => _directInputType;
         set
         {
            if (_directInputType == value)
            {
               return;
            }

            _directInputType = value;
            OnPropertyChanged(DirectInputTypeStr);
         }
      }

      public bool ChemicalIonisationPresent
      {
         get => _chemicalIonisationPresent;
         set
         {
            if (_chemicalIonisationPresent == value)
            {
               return;
            }

            _chemicalIonisationPresent = value;
            OnPropertyChanged(ChemicalIonisationPresentStr);
         }
      }

      public bool AdminMode
      {
         get => _adminMode;
         set
         {
            if (_adminMode == value)
            {
               return;
            }

            _adminMode = value;
            OnPropertyChanged(nameof(AdminMode));
         }
      }

      public bool SettingsFilled
      {
         get => _settingsFilled;
         set
         {
            // There is no equality check here, so each FillSettings call notifies even if
            // SettingsFilled was already true.
            _settingsFilled = value;
            OnPropertyChanged(nameof(SettingsFilled));
         }
      }

      /// <summary>
      /// This is optional. When it is null, the default-value lookups return
      /// ConverterResult.Default() instead of calling it.
      /// </summary>
      public Func<ScanParam, ConverterResult> Converter { get; set; }

      /// <summary>
      /// When this is null, Convert(DeviceScan[], bool) returns NaN instead of a sum.
      /// </summary>
      public Func<ScanConvertParam, double> ScanConverter { get; set; }

      public Func<string> ShowProjectDialog { get; set; }

      public Action<string> ShowMessage { get; set; }

      public Func<double[], double[]>? ShowParams { get; set; }

      public Action<string, string> StoreValue { get; set; }

      public Func<string, string> LoadValue { get; set; }

      /// <summary>
      ///    Первым параметров в функцию попадает имя процесса для отображения
      ///    Вторым - функция отмены
      ///    Третьим - значение в диапазоне 0-1, представляющее собой процент загрузки
      /// </summary>
      public Func<string, Action, Action<double>> CancelWithProgress { get; set; }

      /// <summary>
      /// Only FillSettings assigns these four arrays, so they are null before it runs.
      /// </summary>
      public SettingsFile[] EIPlusFiles { get; private set; }

      public SettingsFile[] EIMinusFiles { get; private set; }

      public SettingsFile[] CIPlusFiles { get; private set; }

      public SettingsFile[] CIMinusFiles { get; private set; }

      /// <summary>
      /// FillSettings calls this after the arrays and SettingsFilled are set, so handlers see the
      /// new lists.
      /// </summary>
      protected void OnSetttingsFilesUpdated()
      {
         SettingsFilesUpdated?.Invoke();
      }

      public event Action SettingsFilesUpdated;

      /// <summary>
      /// Each of these shortcuts runs the converter once. A caller that needs both values can call
      /// GetDefValues once instead.
      /// </summary>
      public double GetDefEmissionCurrent(Segment segment, int ionizationType)
      {
         return GetDefValues(segment, ionizationType).DefEmmissionCurrent;
      }

      public double GetDefGain(Segment segment, int ionizationType)
      {
         return GetDefValues(segment, ionizationType).DefGain;
      }

      /// <summary>
      /// Only the first scan's settings id and polarity are used. An empty Scans array returns the
      /// all-NaN default without calling Converter.
      /// </summary>
      public ConverterResult GetDefValues(Segment segment, int ionizationType)
      {
         if (!segment.Scans.Any())
         {
            return ConverterResult.Default();
         }

         SetupScan scan = segment.Scans.First();
         return Convert(new ScanParam(scan.SettingsId, scan.PolarityType, ionizationType));
      }

      public ConverterResult GetDefValues(SetupScan setupScan, int ionizationType)
      {
         return Convert(new ScanParam(setupScan.SettingsId, setupScan.PolarityType, ionizationType));
      }

      public ConverterResult GetDefValues(TSimChinaMode tSimMode, int ionizationType)
      {
         return Convert(new ScanParam(tSimMode.SettingsId, tSimMode.PolarityType, ionizationType));
      }

      private ConverterResult Convert(ScanParam scanParam)
      {
         if (Converter == null)
         {
            return ConverterResult.Default();
         }

         return Converter(scanParam);
      }

      /// <summary>
      /// Sums ScanConverter over every scan, passing each scan's mass range and length with the
      /// shared fastScan flag. Example: two scans converting to 0.2 and 0.3 give 0.5, and an empty
      /// array gives 0.
      /// </summary>
      public double Convert(DeviceScan[] scans, bool fastScan)
      {
         return ScanConverter == null
                   ? double.NaN
                   : scans.Sum(a => ScanConverter(new ScanConvertParam
                                                        {FastScan = fastScan, MinMass = a.MinMass, MaxMass = a.MaxMass, ScanLength = a.ScanLength}));
      }

      public void FillSettings(IEnumerable<string>? eiPlus, IEnumerable<string>? eiMinus, IEnumerable<string>? ciPlus, IEnumerable<string>? ciMinus)
      {
         // A null list gives a single entry with a null file name. Otherwise a null-name entry
         // goes first only when no given name is null or empty, so at least one blank choice
         // exists. Example: {"a.cfg"} gives [blank, a.cfg], but {"", "a.cfg"} gives ["", a.cfg]
         // with no extra entry.
         SettingsFile[] Convert(IEnumerable<string>? settings)
         {
            var settingsFiles = new List<SettingsFile>();
            if (settings == null)
            {
               settingsFiles.Add(new SettingsFile(null));
            }
            else
            {
               if (!settings.Any(a => string.IsNullOrEmpty(a)))
               {
                  settingsFiles.Add(new SettingsFile(null));
               }

               settingsFiles.AddRange(settings.Select(set => new SettingsFile(set)));
            }

            return settingsFiles.ToArray();
         }

         EIPlusFiles  = Convert(eiPlus);
         EIMinusFiles = Convert(eiMinus);
         CIPlusFiles  = Convert(ciPlus);
         CIMinusFiles = Convert(ciMinus);
         SettingsFilled = true;
         OnSetttingsFilesUpdated();
      }

      /// <summary>
      /// Any polarity other than PolarityType.Positive, including unknown codes, selects the minus
      /// list. An unknown ionization type throws MSDException.
      /// </summary>
      public SettingsFile[] GetSettings(int polarityType, int ionizationType)
      {
         switch (ionizationType)
         {
            case IonizationType.EI:
            {
               return polarityType switch
                         {
                            PolarityType.Positive => EIPlusFiles,
                            _                     => EIMinusFiles
                         };
            }
            case IonizationType.CI:
            {
               return polarityType switch
                         {
                            PolarityType.Positive => CIPlusFiles,
                            _                     => CIMinusFiles
                         };
            }
            default:
               throw new MSDException($"Неизвестный тип ионизации {ionizationType}");
         }
      }

      #region INotifyPropertyChanged members

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// This receives either the name constants above or nameof for the two properties that have
      /// no constant.
      /// </summary>
      protected void OnPropertyChanged(string propertyName)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      #endregion
   }
}
