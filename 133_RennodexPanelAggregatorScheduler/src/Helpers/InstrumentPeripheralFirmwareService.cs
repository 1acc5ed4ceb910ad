/*
 * Static hook for uploading firmware bytes for a parameter. The default delegate does nothing
 * until SetUploadDelegate installs a handler, and each later call replaces it.
 */
using Rennodex.Panel.Common;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public static class InstrumentPeripheralFirmwareService
  {
    private static Action<Param, byte[]> _uploadDelegate = (_,_) => { };

    public static void Upload(Param param, byte[] firmware)
    {
      _uploadDelegate(param, firmware);
    }

    public static void SetUploadDelegate(Action<Param, byte[]> @delegate)
    {
      _uploadDelegate = @delegate;
    }
  }
}
