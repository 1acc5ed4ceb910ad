/*
 * Expires parameters that stop being refreshed: each UpdateParam call restarts a one-shot
 * three-second timer, and if it fires first the parameter is removed from its owner and from this
 * set.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Rennodex.Panel.MsdProcessor.MSD;

namespace Rennodex.Panel.SimplePM3.MSD
{
	internal class AlarmParamsWatcher
	{
		private const int Interval = 3000;

		private readonly ConcurrentDictionary<ParamPropertyWrapper, Timer> _params = new ConcurrentDictionary<ParamPropertyWrapper, Timer>();

		private readonly object _sync = new object();

		public void UpdateParam(ParamPropertyWrapper param)
		{
			lock (_sync)
			{
				Timer timer;
				if (!_params.TryGetValue(param, out timer))
				{
					_params[param] = timer = new Timer(state =>
						{
							lock (_sync)
							{
								Timer t;
								// The single-argument Timer constructor passes the timer itself as
								// state, so a timer no longer stored here does nothing.
								if (!_params.TryGetValue(param, out t) || t != state)
								{
									return;
								}
								param.Owner.RemoveParam(param);
								_params.TryRemove(param, out t);
								if (t != null)
								{
									t.Dispose();
								}
							}
						});
				}
				// Period 0 fires once; re-arming postpones expiry.
				timer.Change(Interval, 0);
			}
		}

		public ParamPropertyWrapper[] Params
		{
			get
			{
				return _params.Keys.ToArray();
			}
		}
	}
}
