/*
 * Classic mode: a registration type code and its segments.
 */
namespace Rennodex.A4MSD.Model.Classes.Modes
{
   public class ClassicMode
   {
      public int RegistrationType { get; set; }

      public Segment[] Segments { get; set; }
   }
}
