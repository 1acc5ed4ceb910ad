/*
 * Keeps one SessionEngine per sample-info id, and removes and disposes each one when its analysis
 * completes or on request. When SCHEDULER_FREE is set, a start channel's Started event launches
 * analyses for permanent sessions whose zero-based StartChannel plus one equals the channel
 * number. Such starts are skipped while a dynamic session holds the lock. Processing a dynamic
 * session sets that lock, and it clears once no dynamic engine remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

public class SessionProcessor : NotifyPropertyChanged, IDisposable
{
	private readonly List<SessionEngine> _engines = new();

	private readonly AggregatorEngine _aggregator;
	private readonly AggregatorSession[] _permanentSessions;
	private readonly object _sync = new();
	private bool _isLockedForDynamic;

	public SessionProcessor(AggregatorEngine aggregator, AggregatorSession[] permanentSessions)
	{
		_aggregator = aggregator;
		_permanentSessions = permanentSessions;
		// Subscribes the same handler on every start channel; Dispose unsubscribes it.
		aggregator.StartChannels.ProcessAll(sch => sch.Started += AnalysisStarted);
	}

	public void Clear()
	{
		_engines.ProcessAll(e => e.Dispose());
		_engines.Clear();
	}

	private void AnalysisStarted(StartChannel startChannel)
	{
		if (!EnvironmentVariables.SCHEDULER_FREE)
			return;
		if (_isLockedForDynamic)
			return;
		_permanentSessions.Where(s => s.StartChannel + 1 == startChannel.Number)
			.ProcessAll(s => {
				var package = new AnalysisPackage()
				{
					SampleInfo = new Nc.Helpers.SampleInfo()
					{
						Project = s.Project,
						Channels = s.ChannelsSettings
					}
				};
				ProcessAnalysis(_aggregator, s, package);
			});
	}
	
	public SessionEngine ProcessAnalysis(AggregatorEngine aggregator, AggregatorSession session, IAnalysisPackage package)
	{
		// The lock is set before any check below, including the early returns.
		if (session.IsDynamic)
			Lock();
		// StartChannel is a zero-based index, and an out-of-range index yields null.
		if (aggregator.StartChannels.Count <= session.StartChannel)
			return null;
		// An engine already registered for the same sample-info id is returned instead of creating
		// a duplicate.
		var engine = _engines.FirstOrDefault(e => e.Session.SampleInfoId == session.SampleInfoId);
		if (engine != null)
			return engine;
		var startChannel = aggregator.StartChannels[session.StartChannel];
		engine = new SessionEngine(session, startChannel, aggregator.Instruments, aggregator.Params, package.SampleInfo, package);
		engine.AnalysisCompleted += SessionAnalysisComplete;
		_engines.Add(engine);
		return engine;
	}

	public void RemoveAnalysis(string sampleInfoId)
	{
		var engine = _engines.FirstOrDefault(e => e.Session.SampleInfoId == sampleInfoId);
		if (engine == null)
			return;
		// An engine still running its analysis is left in place; only idle engines are removed
		// here.
		if (engine.IsAnalysis)
			return;
		engine.AnalysisCompleted -= SessionAnalysisComplete;
		_engines.Remove(engine);
		if (_engines.All(e => !e.Session.IsDynamic))
			UnLock();
		engine.Dispose();
	}

	public bool IsAnalysis => _engines.Any(e => e.IsAnalysis);

	public SessionEngine GetEngine(string projectId, int chromatogramId)
	{
		return _engines.FirstOrDefault(e => (e.ChromatogramWriter.Project == projectId) && (e.ChromatogramWriter.Chromatogram == chromatogramId));
	}

	private void SessionAnalysisComplete(SessionEngine engine)
	{
		lock (_sync)
		{
			engine.AnalysisCompleted -= SessionAnalysisComplete;
			_engines.Remove(engine);
			// Unlocks when no remaining engine belongs to a dynamic session; an empty list also
			// unlocks.
			if (_engines.All(e => !e.Session.IsDynamic))
				UnLock();
			engine.Dispose();
		}
	}

	public void Dispose()
	{
		Clear();
		_aggregator.StartChannels.ProcessAll(sch => sch.Started -= AnalysisStarted);
	}

	private void Lock()
	{
		lock (_sync)
		{
			_isLockedForDynamic = true;
		}
	}

	private void UnLock()
	{
		lock (_sync)
		{
			_isLockedForDynamic = false;
		}
	}
}
