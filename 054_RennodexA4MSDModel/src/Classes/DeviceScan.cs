using System;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Model.Classes
{
   /// <summary>
   /// Single scan as sent to the device, addressed by segment number and position in group.
   /// </summary>
   [Serializable]
   public class DeviceScan : IScanDescription, IMinMaxMass
   {
      public ushort NumSegment { get; set; }

      public ushort NumScanInGroup { get; set; }

      /// <summary>
      ///    Только для группового режима
      /// </summary>
      public ushort NumScanInClassicMode { get; set; }

      public double MinMass { get; set; }

      public double MaxMass { get; set; }

      public bool IsSim { get; set; }

      public double ScanLength { get; set; }

      public bool IsNegativeIons { get; set; }

      /// <summary>
      /// Settings file identifier; null or empty stands for no settings file, matching the entry
      /// FillSettings adds.
      /// </summary>
      public string? SettingsId { get; set; }

      /// <summary>
      ///    Только для SIM сэнов, недоступен на устройстве
      ///    Индексы сэнов <see cref="A4MSDSettings.TSimChinaMode" /> <see cref="TSimScan.ElementaryScans" />, необходимые для
      ///    распознавания объединенных сэнов - элементарных сэнов, попадающих в одно окно.
      /// </summary>
      public int[]? OriginalScanIndexes { get; set; }
   }
}
