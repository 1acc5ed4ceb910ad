/*
 * Runs one background loop that, about once per second, uploads cached chromatograms through a
 * ChromatogramUploader, doing one pass at a time under a lock. Each pass skips chromatograms that
 * are marked broken, are still being recorded, have their metadata file held open or are waiting
 * for a retry time. Failed uploads back off exponentially up to five minutes. Incomplete
 * chromatograms are warned about once after a minute, and corrupted or projectless ones are
 * excluded for the instance's lifetime. Start and Stop share one cancellation source, so a second
 * Start does not launch a second loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

public class ChromatogramUploadManager
{
	private static readonly Lazy<ChromatogramUploadManager> LazyInstance = new(() => new ChromatogramUploadManager());
	private readonly ChromatogramUploader _uploader;
	private const int UploadInterval = 1000;
	private CancellationTokenSource _cts;
	private readonly object _startSync = new();
	private readonly object _passSync = new();
	/// <summary>
	/// Paths are compared case-insensitively, and entries are never removed, so a broken
	/// chromatogram stays skipped.
	/// </summary>
	private readonly HashSet<string> _broken = new(StringComparer.OrdinalIgnoreCase);
	private readonly Dictionary<string, RetryState> _retries = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// DateTime.MinValue marks a chromatogram whose incomplete warning was already logged.
	/// </summary>
	private readonly Dictionary<string, DateTime> _incomplete = new(StringComparer.OrdinalIgnoreCase);
	private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromMinutes(5);
	private static readonly TimeSpan IncompleteWarningDelay = TimeSpan.FromMinutes(1);

	private class RetryState
	{
		public int Failures;
		public DateTime NextAttempt;
	}

	private ChromatogramUploadManager()
	{
		_uploader = new ChromatogramUploader();
	}

	public static ChromatogramUploadManager Instance => LazyInstance.Value;

	public void Start()
	{
		CancellationToken token;
		lock (_startSync)
		{
			// A non-null source means a loop is running; Stop cancels it and clears the field, so
			// a later Start launches a fresh loop.
			if (_cts != null)
				return;
			_cts = new CancellationTokenSource();
			token = _cts.Token;
		}
		PanelThreadHelper.QueueUserWorkItem(() => {
			while (!token.IsCancellationRequested)
			{
				try
				{
					lock (_passSync)
					{
						UploadPass(token);
					}
				}
				catch (Exception e)
				{
					EventsLogger.Error(this, e, "{7B5C107A-46D8-4F9A-90C0-728E3DA4F048}");
				}
				// Waiting on the token's handle lets Stop cut the sleep short instead of waiting
				// the full interval.
				token.WaitHandle.WaitOne(UploadInterval);
			}
		});
	}

	private void UploadPass(CancellationToken token)
	{
		if (!ChromatogramUploader.IsReady)
			return;
		var chroms = ChromatogramUploader.GetChromatograms();
		// Drops retry and incomplete state for chromatograms no longer in the cache, so these
		// dictionaries do not grow without bound.
		foreach (var forgotten in _retries.Keys.Except(chroms, StringComparer.OrdinalIgnoreCase).ToArray())
			_retries.Remove(forgotten);
		foreach (var forgotten in _incomplete.Keys.Except(chroms, StringComparer.OrdinalIgnoreCase).ToArray())
			_incomplete.Remove(forgotten);
		foreach (var chrom in chroms)
		{
			if (token.IsCancellationRequested)
				return;
			if (_broken.Contains(chrom))
				continue;
			if (ChromatogramWriter.CheckInRecord(chrom))
				continue;
			if (IsMetadataLocked(chrom))
				continue;
			if (_retries.TryGetValue(chrom, out var retry) && DateTime.UtcNow < retry.NextAttempt)
				continue;
			bool? sent;
			try
			{
				sent = TryUpload(chrom);
			}
			catch (IOException)
			{
				EventsLogger.Info(this, "Хроматограмма " + Path.GetFileName(chrom) + " занята, отправление невозможно");
				sent = false;
			}
			catch (Exception e)
			{
				EventsLogger.Error(this, e, "{9D3E61B8-75A2-4C0F-8E14-B6F2A09C5D37}");
				sent = false;
			}
			// A null result, for broken or incomplete chromatograms, schedules no delay and leaves
			// retry state as it is.
			if (sent == true)
				_retries.Remove(chrom);
			else if (sent == false)
				RegisterFailure(chrom);
		}
	}

	// Возвращает: true - выгружено; false - попытка неудачная (подлежит повтору с задержкой);
	// null - хроматограмма неполная или сломанная (повреждение, нет проекта), повтор с задержкой не назначается.
	private bool? TryUpload(string chrom)
	{
		ChromatogramWrapper wrapper;
		try
		{
			wrapper = ChromatogramWrapper.Load(chrom, ChromatogramLoadLevels.All);
		}
		catch (JsonException e)
		{
			MarkBroken(chrom, "повреждена: " + e.Message, e);
			return null;
		}
		if (wrapper == null)
		{
			ReportIncomplete(chrom);
			return null;
		}
		try
		{
			if (!File.Exists(Path.Combine(chrom, ChromatogramWrapper.MetadataFileName)))
			{
				ReportIncomplete(chrom);
				return null;
			}
			_incomplete.Remove(chrom);
			if (wrapper.Metadata.Project == null)
			{
				MarkBroken(chrom, "без проекта");
				return null;
			}
			return _uploader.Upload(wrapper);
		}
		finally
		{
			wrapper.Dispose();
		}
	}

	private void ReportIncomplete(string chrom)
	{
		if (!_incomplete.TryGetValue(chrom, out var since))
		{
			_incomplete[chrom] = DateTime.UtcNow;
			return;
		}
		// Example: first seen at time T, a call at T+30 s returns silently, and a call at T+65 s
		// logs once and stores MinValue so later calls stay quiet.
		if (since == DateTime.MinValue || DateTime.UtcNow - since < IncompleteWarningDelay)
			return;
		_incomplete[chrom] = DateTime.MinValue;
		EventsLogger.Warning(this, $"Хроматограмма {chrom} в кэше без файла {ChromatogramWrapper.ChromatogramFileName} или {ChromatogramWrapper.MetadataFileName} и не выгружается");
	}

	private static bool IsMetadataLocked(string chrom)
	{
		var metadataFile = Path.Combine(chrom, ChromatogramWrapper.MetadataFileName);
		if (!File.Exists(metadataFile))
			return false;
		try
		{
			// Even with FileShare.ReadWrite, opening throws IOException when another handle holds
			// the file without sharing, which counts as locked.
			using var stream = new FileStream(metadataFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			return false;
		}
		catch (IOException)
		{
			return true;
		}
	}

	private void MarkBroken(string chrom, string reason, Exception e = null)
	{
		_broken.Add(chrom);
		var message = $"Хроматограмма {chrom} в кэше {reason} и не выгружается";
		if (e == null)
			EventsLogger.Warning(this, message);
		else
			EventsLogger.Error(this, new Exception(message, e), "{3f0f6b7e-2a51-4c8e-9a0e-5d7c1b9e4f21}");
	}

	private void RegisterFailure(string chrom)
	{
		// If the chromatogram directory is gone, no retry is needed and its state is discarded.
		if (!Directory.Exists(chrom))
		{
			_retries.Remove(chrom);
			return;
		}
		if (!_retries.TryGetValue(chrom, out var retry))
			_retries[chrom] = retry = new RetryState();
		retry.Failures++;
		// The delay is 2^failures seconds capped at five minutes: failures 1, 2 and 3 give 2, 4
		// and 8 s, and from failure 9 (512 s) on it stays at 300 s. Clamping the exponent at 20
		// keeps Math.Pow bounded.
		var delay = TimeSpan.FromMilliseconds(Math.Min(MaxRetryDelay.TotalMilliseconds, 1000 * Math.Pow(2, Math.Min(retry.Failures, 20))));
		retry.NextAttempt = DateTime.UtcNow + delay;
		EventsLogger.Warning(this, $"Хроматограмма {Path.GetFileName(chrom)} не выгружена (попытка {retry.Failures}), следующая через {delay.TotalSeconds:0} с");
	}

	public bool IsUseful()
	{
		return ChromatogramUploader.GetChromatograms().Any();
	}

	public void Stop()
	{
		lock (_startSync)
		{
			_cts?.Cancel();
			_cts = null;
		}
	}
}
