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
			if (!_params.TryGetValue(param, out Timer prevTimer))
			{
				_params[param] = prevTimer = new Timer(state =>
				{
					// Runs on a thread-pool thread once the timer fires; the reading leaves its
					// owner before its dictionary entry and timer are released.
					param.Owner.RemoveParam(param);
					_params.TryRemove(param, out Timer timer);
					timer?.Dispose();
				});
			}

			// Rearms the one-shot timer on every refresh (period 0 means no repeat), so a reading
			// is dropped 3000 ms after its last update.
			prevTimer.Change(Interval, 0);
		}

		public ParamPropertyWrapper[] Params => _params.Keys.ToArray();
	}
}
