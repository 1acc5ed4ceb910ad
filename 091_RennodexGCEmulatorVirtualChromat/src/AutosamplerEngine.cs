/*
 * Groups the params of autosampler-category devices into one Autosampler per device key, and keeps
 * those groups in step with the param collection. The groups are built from a snapshot at
 * construction. Later, if the collection raises change notifications, added params are routed to
 * their group, and removed params may end it. A group is dropped when its RemoveParam reports that
 * no mode param is left. The engine also subscribes to EventBus events.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    internal class AutosamplerEngine
    {
        #region Private Fields

        /// <summary>
        /// Kept so that every group can be rebuilt from the current contents on a Reset.
        /// </summary>
        private readonly IEnumerable<Param> _params;
        /// <summary>
        /// Keyed by the string from GetId, which is the device id joined to the device number.
        /// </summary>
        private readonly ConcurrentDictionary<string, Autosampler> _autosamplers;

        #endregion Private Fields

        #region Constructors

        public AutosamplerEngine(IEnumerable<Param> @params)
        {
            _autosamplers = new ConcurrentDictionary<string, Autosampler>();
            _params = @params;

            // Groups are tracked only for collections that raise change notifications; otherwise
            // the groups stay as built at construction.
            var collection = _params as INotifyCollectionChanged;

            if (collection != null)
            {
                collection.CollectionChanged += ParamsCollectionChanged;
            }

            CreateAutosamplers(@params.ToArray());

            EventBus.OnEvent += OnEvent;
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// The first param seen for a key creates its group, and each later param with the same key
        /// joins it; params whose device is not an autosampler are skipped.
        /// </summary>
        private void CreateAutosamplers(Param[] @params)
        {
            foreach (var param in @params)
            {
                if (param.Info.Device.Category != DeviceCategory.Autosampler)
                {
                    continue;
                }

                Autosampler autosampler;
                if (!_autosamplers.TryGetValue(GetId(param), out autosampler))
                {
                    _autosamplers[GetId(param)] = autosampler = new Autosampler();
                }

                autosampler.AddParam(param);
            }
        }

        /// <summary>
        /// A group whose mode param was never added reports empty on any removal, so it is dropped
        /// too.
        /// </summary>
        private void RemoveAutosamplers(Param[] @params)
        {
            foreach (var param in @params)
            {
                Autosampler autosampler;
                if (_autosamplers.TryGetValue(GetId(param), out autosampler) && autosampler.RemoveParam(param))
                {
                    Autosampler remove;
                    _autosamplers.TryRemove(GetId(param), out remove);
                }
            }
        }

        private static string GetId(Param param)
        {
            // For example, DeviceId "AS" and DeviceNumber 1 give the key "AS1".
            return $"{param.Id.DeviceId}{param.Id.DeviceNumber}";
        }

        private void OnEvent(EventBundle bundle)
        {
            switch (bundle.Name)
            {
                case "Start":
                    break;
                case "Stop":
                    break;
                case "RunMethod":
                    break;
            }
        }

        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no item lists, so the groups are built again from the collection.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The old groups are cleared and then rebuilt from the full collection.
                _autosamplers.Clear();

                CreateAutosamplers(_params.ToArray());

                return;
            }

            // Removals run before additions, so a replaced param is dropped and then added back.
            if (e.OldItems != null)
            {
                var list = e.OldItems.OfType<Param>().ToArray();

                RemoveAutosamplers(list);
            }

            if (e.NewItems != null)
            {
                var list = e.NewItems.OfType<Param>().ToArray();

                CreateAutosamplers(list);
            }
        }

        #endregion Private Methods
    }

    /// <summary>
    /// Pairs a param with a property name; both values are set once in the constructor and are
    /// read-only from outside.
    /// </summary>
    internal class ParamBundle
    {
        #region Constructors

        public ParamBundle(Param param, string property)
        {
            Param = param;
            Property = property;
        }

        #endregion Constructors

        #region Public Properties

        public Param Param { get; private set; }

        public string Property { get; private set; }

        #endregion Public Properties
    }
}
