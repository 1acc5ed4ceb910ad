/*
 * Decides whether the local build is current by comparing the version of the assembly that holds
 * AboutController with the version reported by a panel server's /info endpoint.
 */
using System;
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel3.Controllers;
namespace Rennodex.Panel3.Helpers {

  public static class LocalServerUpdater {

	  public static bool CheckVersion(string pnl_url) {
		  Version sver = ParseVersion(GetServerInfo(pnl_url)?.version);
		  Version rver = ParseVersion(GetLocalVersion());
		  EventsLogger.Info(nameof(LocalServerUpdater), $"Server version: {sver}; Local version: {rver}");
		  if (sver == null || rver == null)
		    return true;
		  return rver >= sver;
	  }

	  internal static Info GetServerInfo(string pnl_url) {
		  try {
			  // Any exception is logged as a warning with its base message and turns into null.
			  return HttpHelper.GetTypedResponse<Info>(pnl_url + "/info");
		  } catch (Exception ex) {
			  EventsLogger.Warning(nameof(LocalServerUpdater), pnl_url + "/info не ответил: " + ex.GetBaseException().Message);
			  return null;
		  }
	  }
	  internal static string GetLocalVersion() {
		  return Assembly.GetAssembly(typeof(AboutController))?.GetName().Version?.ToString();
	  }



	  public static Version ParseVersion(string version) {
		  // Trims whitespace first; null or unparseable text yields null instead of throwing.
		  if (!Version.TryParse(version?.Trim(), out var v))
			  return null;
		  return v;
	  }

	}

}
