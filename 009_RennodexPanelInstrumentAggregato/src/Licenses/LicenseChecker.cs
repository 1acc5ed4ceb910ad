/*
 * Checks instrument licences against a server before instruments may be used. Every
 * license-dependent instrument is locked first. One query of type name and comma-joined serials is
 * then sent over HTTP on a worker task. Instruments are unlocked only when the server answers OK
 * with an empty serial array. A failed or refused check queues a user message on the panel thread
 * and logs a warning. The caller waits for the worker's result.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Ph = Rennodex.Panel.Common.Primitives.Helpers.Ph;

namespace Rennodex.Panel.Instrument.Aggregator.Licenses
{
  /// <summary>
  /// Holds the query's device type and comma-joined serial numbers.
  /// </summary>
  class LicenseInstruments
  {
    public string name { get; set; }
    public string number { get; set; }
  }

  public static class LicenseChecker
  {
    /// <summary>
    /// Проверка лицензий
    /// </summary>
    public static async Task<bool> CheckLicense(IInstrument[] instruments)
    {
      LicenseInstruments li = null;
      var licenseDependentInstruments = instruments.OfType<ILicenseDependentInstrument>().ToArray();
      // Locking comes first, so every early return below leaves the instruments locked.
      licenseDependentInstruments.ProcessAll(i => i.IsLocked = true);

      var msds = licenseDependentInstruments.OfType<IMSDInstrument>().ToArray();
      var hplcs = licenseDependentInstruments.OfType<IHPLCInstrument>().ToArray();

      if (msds.Length > 0)
      {
        // E.g. serials "A1" and "B2" give number "A1,B2".
        li = new LicenseInstruments { name = "msd", number = string.Join(",", msds.Select(m => m.SerialNumber)) };
      }
      // When both kinds are present this replaces the MSD query, so only HPLC serials are sent,
      // yet a success unlocks every instrument in licenseDependentInstruments.
      if (hplcs.Length > 0)
      {
        li = new LicenseInstruments { name = "hplc", number = string.Join(",", hplcs.Select(m => m.SerialNumber)) };
      }


      const string logCat = "LicenseChecker";
      EventsLogger.Info(logCat, $"Проврка лицензий для приборов {li?.name} - [{li?.number}]");

      var task = new TaskFactory<bool>().StartNew(() =>
      {
        // With no MSD or HPLC instruments, no request is made and true is returned; any other
        // license-dependent instruments stay locked.
        if (li == null)
        {
          return true;
        }

        var response = HttpHelper.GetResponse(GetLicenseServerUrl(li.name, li.number));
        // A non-OK status shows a message, logs a warning and returns false without unlocking.
        if (response.StatusCode != HttpStatusCode.OK)
        {
          PanelThreadHelper.QueueUserWorkItem(() =>
          {
            MessageHelper.ShowMessage("Error accessing the license server. Functionality is limited.", Ph.P(), () => { });
          });
          EventsLogger.Warning(logCat,
            $"Проврка лицензий не возможна. Сервер не доступен. Функционал ограничен.");
          return false;
        }
        string content = response.Content.ReadAsStringAsync().Result;
        // An empty body returns false with no message and no log entry.
        if (string.IsNullOrEmpty(content))
        {
          return false;
        }

        string[] serials = Serializer.JsonDeserializeFromString<string[]>(content);
        // A non-empty array counts as a refusal; only an empty array reaches the unlock below.
        if (serials.Length != 0)
        {
          PanelThreadHelper.QueueUserWorkItem(() =>
          {
            var lm = GetLicenseMessageEx(instruments);
            MessageHelper.ShowMessage(lm.Str, Ph.P(lm.Params), () => { });
          });
          EventsLogger.Warning(logCat,
            $"Проврка лицензий не прошла {string.Join("; ", serials)}. Функционал ограничен.");
          return false;
        }

        licenseDependentInstruments.ProcessAll(i => i.IsLocked = false);
        EventsLogger.Info(logCat,
          $"Проврка лицензий выполнена. приборы разблокированы.");
        return true;
      });
      // The method has no await, so this blocks the calling thread until the worker finishes.
      return task.Result;
    }
    /// <summary>
    /// Types other than MSD and HPLC map to null and are joined as empty text; the link lists the
    /// serials of all instruments, not just license-dependent ones.
    /// </summary>
    private static string GetLicenseMessage(IInstrument[] instruments)
    {
      StringBuilder sb = new StringBuilder();
      string devices = string.Join(",", instruments.OfType<ILicenseDependentInstrument>().Select(instrument =>
      {
        string type = (instrument is IMSDInstrument) ? "MSD" : (instrument is IHPLCInstrument) ? "HPLC" : null;
        if (type == null)
          return null;
        return $"{type}, #.№ {instrument.SerialNumber}";
      }));
      sb.AppendLine(
        $"<a href='{GetLicenseServerSiteUrl(string.Join(",", instruments.Select(i => i.SerialNumber).ToArray()))}'>" +
        $"You need to activate the license for the devices: " +
        $"{devices}" +
        $"</a>"
      );
      return sb.ToString();
    }

    /// <summary>
    /// Builds a localizable link text in which {0} is the header and {1}, {2}, … are the type
    /// names, each followed by its serial. E.g. one MSD with serial 42 gives "…{0}: {1}
    /// #42&lt;/a&gt;" with the parameters ["You need to activate the license for the devices",
    /// "MSD"]. The projection pInfo is enumerated twice, once for the parameters and once for the
    /// format text.
    /// </summary>
    private static LocalizableString GetLicenseMessageEx(IInstrument[] instruments)
    {
      var pullInfo = new System.Collections.Generic.List<string>() { "You need to activate the license for the devices" };
      var pInfo = instruments.OfType<ILicenseDependentInstrument>().Select(instrument =>
      {
        string type = (instrument is IMSDInstrument) ? "MSD" : (instrument is IHPLCInstrument) ? "HPLC" : null;
        if (type == null)
          return null;
        return new[] { type, $"#{instrument.SerialNumber}" };
      });

      pullInfo.AddRange(pInfo.Select(d => d[0]));


      return new LocalizableString(
        $"<a href='{GetLicenseServerSiteUrl(string.Join(",", instruments.Select(i => i.SerialNumber).ToArray()))}'>" +
        "{0}: " +
        $"{string.Join(",", pInfo.Select((data, i) =>$"{{{i + 1}}} {data[1]}"))}" +
        $"</a>", pullInfo.ToArray()
      );
    }

    private static string GetLicenseServerUrl(string name, string serials)
    {
      if (CommandLine.StandAloneChild)
      {
        string addr = Environment.GetEnvironmentVariable("NGINX_ADDR");
        string port = Environment.GetEnvironmentVariable("NGINX_PORT");
        return $"http://{addr}:{port}/api/n4/v1/license/check_license?name={name}&number={serials}";
      }

      var anlUrl = new Uri(CommandLine.anl_url);
      return $"{anlUrl.GetLeftPart(UriPartial.Authority)}{"/api/n4/v1/license/check_license"}?name={name}&number={serials}";
    }

    /// <summary>
    /// Uses the same base rules as GetLicenseServerUrl but points at the licence site page with
    /// only the serials.
    /// </summary>
    private static string GetLicenseServerSiteUrl(string serials)
    {
      if (CommandLine.StandAloneChild)
      {
        string addr = Environment.GetEnvironmentVariable("NGINX_ADDR");
        string port = Environment.GetEnvironmentVariable("NGINX_PORT");
        return $"http://{addr}:{port}/n4/license/?serials={serials}";
      }
      var anlUrl = new Uri(CommandLine.anl_url);
      return $"{anlUrl.GetLeftPart(UriPartial.Authority)}{"/n4/license/"}?serials={serials}";
    }

  }
}
