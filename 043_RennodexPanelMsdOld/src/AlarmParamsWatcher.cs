using Rennodex.Panel.Common;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace Rennodex.Panel.MsdOld
{
	class AlarmParamsWatcher
	{
		private readonly ConcurrentDictionary<ParamPropertyWrapper, Timer> _params = new();
		private const int Interval = 3000;


		public void UpdateParam(ParamPropertyWrapper param)
		{
			lock (_params)
			{
				if (!_params.TryGetValue(param, out Timer prevTimer))
				{
					_params[param] = prevTimer = new Timer(state =>
					{
						// Runs on a thread-pool thread once the timer fires; only the timer still
						// registered for the reading removes it, its entry and itself.
						lock (_params)
						{
							if (!_params.TryGetValue(param, out Timer timer) || timer != state)
								return;
							param.Owner.RemoveParam(param);
							_params.TryRemove(param, out timer);
							timer.Dispose();
						}
					});
				}

				// Rearms the one-shot timer on every refresh (period 0 means no repeat), so a reading
				// is dropped 3000 ms after its last update.
				prevTimer.Change(Interval, 0);
			}
		}

		public ParamPropertyWrapper[] Params => _params.Keys.ToArray();
	}
}
