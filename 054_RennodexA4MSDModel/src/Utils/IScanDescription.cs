/*
 * Read-only segment and in-group scan numbers, implemented by DeviceScan.
 */
namespace Rennodex.A4MSD.Model.Utils
{
   public interface IScanDescription
   {
      ushort NumSegment { get; }

      ushort NumScanInGroup { get; }
   }
}
