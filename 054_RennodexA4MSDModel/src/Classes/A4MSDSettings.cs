using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Model.Classes
{
   /// <summary>
   /// Acquisition method settings as edited in the interface; ModeType selects which of ClassicMode
   /// or TSimChinaMode applies.
   /// </summary>
   public class A4MSDSettings : IScanSettings
   {
      /// <summary>
      ///    Старая версия
      ///    Если значение истинно, то написано GCsearchModel, иначе инструментальный ПО (overview)
      /// </summary>
      public bool OldVersion { get; set; }

      public bool IsFastScan { get; set; }

      /// <summary>
      /// Holds one of the AnalysisLengthType constants; UserAnalysisLength is the value for the
      /// Custom choice.
      /// </summary>
      public int AnalysisLengthType { get; set; }

      public double UserAnalysisLength { get; set; }

      /// <summary>
      /// The analysis time of AnalysisLengthType: the chromatograph's (chromTime), the direct input program's or
      /// the user's.
      /// </summary>
      public double GetAnalysisTime(double chromTime)
      {
         return MSDSettingsHelper.GetAnalysisTime(this, chromTime);
      }

      public double IonSourceTemp { get; set; }

      public double TransferLineTemp { get; set; }

      /// <summary>
      /// Holds one of the IonizationType constants; the gas reagent fields below are meaningful for
      /// chemical ionization.
      /// </summary>
      public int IonizationType { get; set; }

      /// <summary>
      ///    Тип реагенто-образующего газа
      /// </summary>
      public int GasReagentType { get; set; }

      /// <summary>
      ///    Поток реагентно-образующего газа
      /// </summary>
      public double GasReagentFlow { get; set; }

      /// <summary>
      ///    Ввод реагентно-образующего газа
      /// </summary>
      public int GasReagentInlet { get; set; }

      /// <summary>
      /// Holds one of the CalibrationGasType constants.
      /// </summary>
      public int CalibrationGasType { get; set; }

      /// <summary>
      /// Holds one of the ModeType constants.
      /// </summary>
      public int ModeType { get; set; }

      public DirectInput DirectInput { get; set; }

      public ClassicMode ClassicMode { get; set; }

      public TSimChinaMode TSimChinaMode { get; set; }
   }
}
