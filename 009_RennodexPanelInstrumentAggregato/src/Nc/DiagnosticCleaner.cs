/*
 * Runs a background loop that prunes the diagnostics root once a day. A folder whose name matches
 * no current profile id is deleted whole. Inside a matching folder, each file older than that
 * profile's DiagnosticStorageTime in days is deleted. Errors are logged per folder and per file,
 * so one failure does not stop the pass.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public static class DiagnosticCleaner
	{
        private static bool _isActual;
        private static bool _isRunning;
        
        public static void Start()
		 {
			// The flag prevents a second loop from starting. It is cleared only after the loop
			// exits.
			if (_isRunning) return;
			_isRunning = true;
			_isActual = true;

			PanelThreadHelper.QueueUserWorkItem(() =>
			{
				while (_isActual)
				{
					var profiles = AggregatorProfileManager.Profiles.ToArray();

					var root = DiagnosticWriter.GetDiagnosticsFolder();
					if (!Directory.Exists(root)) Directory.CreateDirectory(root);

					var directories = Directory.EnumerateDirectories(root);

					foreach (var directory in directories)
					{
						try
						{
							var profileId = Path.GetFileName(directory);
							var profile = profiles.FirstOrDefault(p => p.Id == profileId);
							if (profile == null)
							{
								Directory.Delete(directory, true);
								continue;
							}

							foreach (var file in Directory.EnumerateFiles(directory))
							{
								try
								{
									var fileInfo = new FileInfo(file);
									// Age is measured from creation time. With a storage time of 7
									// days, a file created 8 days ago is deleted and one created 6
									// days ago is kept.
									if (fileInfo.CreationTime + TimeSpan.FromDays(profile.DiagnosticStorageTime) < DateTime.Now)
									{
										File.Delete(file);
									}
								}
								catch (Exception ex)
								{
									EventsLogger.Error(nameof(DiagnosticCleaner), ex, "{0cb8c6de-ab50-46ef-b906-3e90ed02941f}");
								}
							}
						}
						catch (Exception ex)
						{
							EventsLogger.Error(nameof(DiagnosticCleaner), ex, "{125e914c-7247-4b55-a5c7-2acf2902ed4e}");
						}
					}

					// The pass repeats only after a full day of sleep.
					Thread.Sleep(TimeSpan.FromDays(1));
				}

				_isRunning = false;
			});
		}

		/// <summary>
		/// Only clears the flag. The loop notices it after the current sleep ends, and until then a
		/// new Start call returns at once.
		/// </summary>
		public static void Stop()
		{
			_isActual = false;
		}
	}
}
