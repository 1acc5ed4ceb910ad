/*
 * Groups autosampler-category params into one Autosampler per device and keeps that grouping in
 * step with a param collection that raises change notifications. The constructor subscribes to
 * collection changes, builds instances from a snapshot of the collection, and then listens on
 * EventBus. Added params are routed to their device's instance. Removed params go to RemoveParam,
 * and an instance is dropped once it reports that it holds no mode param.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Rennodex.Panel.Common;

using Rennodex.GCEmulator.VirtualChromatograph.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    class AutosamplerEngine
    {

        private readonly IEnumerable<Param> _params;

        /// <summary>
        /// Keyed by GetId; for example, DeviceId "AS" with DeviceNumber 2 gives "AS2".
        /// </summary>
        private readonly ConcurrentDictionary<string, Autosampler> _autosamplers = new ConcurrentDictionary<string, Autosampler>();

        public AutosamplerEngine(IEnumerable<Param> @params)
        {

            _params = @params;

            if (_params is INotifyCollectionChanged coll)
            {

                coll.CollectionChanged += ParamsCollectionChanged;

            }

            CreateAutosamplers(@params.ToArray());

            EventBus.OnEvent += OnEvent;
        }

        private void CreateAutosamplers(Rennodex.Panel.Common.Param[] @params)
        {

            foreach (var param in @params)
            {
                if (param.Info.Device.Category == Panel.Common.DeviceCategory.Autosampler)
                {

                    // A second param for the same device joins the existing instance instead of
                    // replacing it.
                    if (!_autosamplers.TryGetValue(GetId(param), out var autosampler))
                    {

                        _autosamplers[GetId(param)] = autosampler = new Autosampler();

                    }

                    autosampler.AddParam(param);

                }
            }

        }

        private void RemoveAutosamplers(Rennodex.Panel.Common.Param[] @params)
        {

            foreach (var param in @params)
            {
                // No category check is made here; a param whose key has no instance is skipped.
                if (_autosamplers.TryGetValue(GetId(param), out var autosampler))
                {

                    if (autosampler.RemoveParam(param))
                    {

                        _autosamplers.TryRemove(GetId(param), out var _);

                    }

                }

            }

        }


        private static string GetId(Rennodex.Panel.Common.Param param)
        {

            return $"{param.Id.DeviceId}{param.Id.DeviceNumber}";
        }

        private void OnEvent(EventBundle bundle)
        {

            // "Start", "Stop" and "RunMethod" fall through to break, so no event name changes any
            // state.
            switch (bundle.Name)
            {

                case "Start":

                case "Stop":

                case "RunMethod":

                    break;

            }

        }

        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // A Reset carries no item lists, so every instance is rebuilt from the current
            // collection.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {

                _autosamplers.Clear();

                CreateAutosamplers(_params.ToArray());

                return;

            }

            // Old items are handled before new ones. For a Replace of a mode param, the old
            // instance may be dropped before the new param creates or joins one.
            if (e.OldItems != null)
            {

                // OfType skips any item that is not a Param.
                var @params = e.OldItems.OfType<Param>().ToArray();

                RemoveAutosamplers(@params);

            }

            if (e.NewItems != null)
            {

                var @params = e.NewItems.OfType<Param>().ToArray();

                CreateAutosamplers(@params);

            }

        }

    }
}
