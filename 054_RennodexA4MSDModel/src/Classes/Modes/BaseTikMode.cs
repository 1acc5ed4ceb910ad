namespace Rennodex.A4MSD.Model.Classes.Modes
{
   /// <summary>
   /// Adds optional total ion scans alongside the main mode scans.
   /// </summary>
   public class BaseTikMode : BaseSegment
   {
      public bool UseTik { get; set; }

      public double? TikTime { get; set; }

      /// <summary>
      ///    Массив обычных сэнов для ТИКа
      /// </summary>
      public SetupScan[] Tik { get; set; }
   }
}
