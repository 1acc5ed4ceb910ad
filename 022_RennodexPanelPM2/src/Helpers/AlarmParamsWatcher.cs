using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Helpers;

/// <summary>
/// Removes a parameter from its owner when it has not been updated for three seconds.
/// </summary>
internal class AlarmParamsWatcher
{
    private const int Interval = 3000;

    public void UpdateParam(ParamPropertyWrapper<byte> param)
    {
        lock (_params)
        {
            if (!_params.TryGetValue(param, out var timer))
            {
                // The timer callback runs on a pool thread and changes the dictionary under the same lock.
                _params[param] = timer = new Timer(state =>
                {
                    lock (_params)
                    {
                        // Only the timer still registered for the parameter removes it.
                        if (!_params.TryGetValue(param, out var t) || t != state)
                            return;
                        param.Owner.RemoveParam(param);
                        _params.Remove(param);
                    }
                });
            }

            // Each update pushes the one-shot removal back by the full interval.
            timer.Change(Interval, 0);
        }
    }

    private readonly Dictionary<ParamPropertyWrapper<byte>, Timer> _params = new();
}
