/*
 * Builds a channel display name from a parameter's device name and device number, adding the
 * parameter's own name when the short form would be ambiguous.
 */
using System.Linq;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
  public static class ChannelNameHelper
  {
    public static string GetChannelName(Param param)
    {
      if (param == null)
        return null;
      ChromatographDevice chromatographDevice = param.Tag as ChromatographDevice;

      string deviceName = chromatographDevice?.Name ?? param?.Info?.Device?.Name;

      // The short form, e.g. "Det-2", is used only for the sole integrable parameter of a
      // chromatograph device; otherwise, including when Tag is not such a device, the result is
      // e.g. "Det-2-Signal".
      if (chromatographDevice?.Params?.Count(p => p?.Info?.Integrable == true) == 1 &&
          param.Info.Integrable)
        return $"{deviceName}-{param.Id.DeviceNumber}";
      return $"{deviceName}-{param.Id.DeviceNumber}-{param.Info.Name}";
    }
  }
}
