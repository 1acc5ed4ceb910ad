namespace Rennodex.A4MSD.Model.Classes.Modes
{
   /// <summary>
   /// SIM scan active in a window measured from the peak retention time.
   /// </summary>
   public class TSimScan : BaseSetupScan, ISimScan
   {
      /// <summary>
      ///    Время выхода пика
      /// </summary>
      public double RetentionTime { get; set; }

      /// <summary>
      ///    Ширина окна, отсчитываемая от времени выхода пика
      /// </summary>
      public double WindowWidth { get; set; }
   }
}
