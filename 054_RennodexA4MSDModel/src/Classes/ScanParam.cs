/*
 * Immutable input to MSConfig.Converter, where FileName receives the SettingsId of the scan or
 * mode being looked up, together with the polarity and ionization codes.
 */
namespace Rennodex.A4MSD.Model.Classes
{
   public readonly struct ScanParam
   {
      public ScanParam(string fileName, int polarityType, int ionizationType)
      {
         FileName       = fileName;
         PolarityType   = polarityType;
         IonizationType = ionizationType;
      }

      public string FileName { get; }

      public int PolarityType { get; }

      public int IonizationType { get; }
   }
}
