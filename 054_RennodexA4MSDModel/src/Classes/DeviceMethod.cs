using System;

namespace Rennodex.A4MSD.Model.Classes
{
   /// <summary>
   /// Method in the form sent to the device, as opposed to the editing model in A4MSDSettings.
   /// </summary>
   [Serializable]
   public class DeviceMethod
   {
      public double AnalysisTime { get; set; }

      /// <summary>
      ///    Должен быть только для инструментального ПО
      /// </summary>
      public bool IsCentroid { get; set; }

      /// <summary>
      ///    Должен быть для GCsearchModel
      /// </summary>
      public double SamplesPerMass { get; set; }

      public double IonSourceTemperature { get; set; }

      public double TransitionLineTemperature { get; set; }

      /// <summary>
      ///    Калибровочный газ
      /// </summary>
      public int CalibrationGas { get; set; }

      /// <summary>
      /// Null when the method carries no chemical ionization settings.
      /// </summary>
      public DeviceChemicalIonization? ChemicalIonization { get; set; }

      /// <summary>
      ///    Данные прямого ввода
      /// </summary>
      public Isoterm[] DirectInputIsoterms { get; set; }

      /// <summary>
      /// Segments, each carrying its own begin time and the scans run from it.
      /// </summary>
      public DeviceSegment[] Segments { get; set; }

      /// <summary>
      ///    Сэнгрупповые массивы с временной меткой, если базы разные, то первый элемент массив для обычных сэнов, второй SIM
      /// </summary>
      public uint[][]? MatchingIds { get; set; }
   }
}
