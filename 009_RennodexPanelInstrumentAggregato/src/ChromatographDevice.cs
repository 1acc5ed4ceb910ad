/*
 * Groups the Param objects that belong to one device and exposes display and status state for
 * binding. A main param supplies the base name, device number, category and protocol id. AddParam
 * and RemoveParam keep in step the keyed param dictionary, the name-qualifier param, the "NC"
 * param and the comment processors, and raise change notifications for Name, IsOutOfNorm and
 * IsNotConnected. The out-of-norm flag is cached and is cleared whenever a param's Wrong changes
 * or a param is removed. Comment processors rebuild comment strings from the values of the params
 * they reference, one for the device and one for each param that has a comment.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Rennodex.Panel.Instrument.Aggregator
{
    [DebuggerDisplay("{ProtocolName} - {FullName}")]
    public class ChromatographDevice : NotifyPropertyChanged
    {
        /// <summary>
        /// Keyed by ParamId, so a later param with the same ParamId replaces the stored one.
        /// </summary>
        private readonly ConcurrentDictionary<string, Param> _params = new ConcurrentDictionary<string, Param>();
        private Param _param;
        private string _protocolName;
        private DeviceCategory _deviceCategory;
        private string _name;
        private int _index;
        private Param _groupParam = null;
        private Param _ncParam;
        /// <summary>
        /// One processor per param whose Info.Comment is set; it tracks the params of this device
        /// named in that comment and writes into that param's Comment.
        /// </summary>
        private readonly ConcurrentDictionary<Param, CommentProcessor> _paramCommentProcessors = new();
        private CommentProcessor _commentProcessor;
        /// <summary>
        /// Cached result of GetIsOutOfNorm; null means it must be recomputed on the next read.
        /// </summary>
        private bool? _isOutOfNorm = null;
        private Param _infoGroupParam = null;
        private string _comment;
        private bool _notifier;
        private Param _nameQualifierParam;

        public ChromatographDevice(Param param)
        {
            SetMainParam(param);
        }

        public Param[] GetCommentParams(Param param)
        {
            return _paramCommentProcessors.TryGetValue(param, out var cp)
                ? cp.GetCommentParams()
                : null;
        }

        /// <summary>
        /// Moves the Device.PropertyChanged subscription to the new param, so only one device info
        /// is observed at a time. The device-level comment processor is created once, from the
        /// first main param that has a device comment.
        /// </summary>
        private void SetMainParam(Param param)
        {
            if (_param != null)
            {
                _param.Info.Device.PropertyChanged -= DeviceInfoChanged;
            }
            _param = param;
            _param.Info.Device.PropertyChanged += DeviceInfoChanged;
            _name = param.Info.Device.Name;

            if (_commentProcessor == null && param.Info.Device.Comment != null)
            {
                _commentProcessor = new CommentProcessor(param.Info.Device.Comment, e => Comment = e);
            }

            // The cast throws if the param does not implement IIdentifiable<Id>.
            var identifiable = (IIdentifiable<Id>)param;
            _index = identifiable.Id.DeviceNumber;
            _deviceCategory = param.Info.Device.Category;
            _protocolName = identifiable.Id.DeviceId;

            RaisePropertyChanged(nameof(Name), nameof(FullName));
        }

        private void DeviceInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            Name = _param.Info.Device.Name;
        }

        public Param Param => _param;

        public string Name
        {
            // When the qualifier param holds a non-empty value, the name is taken from that param
            // instead of the stored device name.
            get => IsNameQualified ? GetQualDevName(_nameQualifierParam) : _name;
            set => SetProperty(ref _name, value, nameof(Name), nameof(FullName));
        }

        private string GetQualDevName(Param param)
        {
            try
            {
                // Reads the assigned value as int; for an enum param it selects the enum name,
                // e.g. 2 gives Names[2]. Any exception, such as an index past the names, falls
                // back to the device name in the param info.
                var @enum = ParamValueHelper.GetValue<int>(param, p => p.Assigned);
                return param.Info is EnumInfo enumInfo
                    ? enumInfo.Names[Convert.ToInt32(@enum)]
                    : @enum.ToString();
            }
            catch (Exception)
            {
                return param.Info.Device.Name;
            }
        }

        /// <summary>
        /// A qualifier param that carries DeviceNumberEx overrides the main param's device number.
        /// </summary>
        public int Index => _nameQualifierParam is { DeviceNumberEx: { } } qParam ? qParam.DeviceNumberEx.GetValueOrDefault() : _index;
        public string FullName => Name + " - " + Index.ToString();
        public string ProtocolName => _protocolName;
        public DeviceCategory DeviceCategory => _deviceCategory;

        public bool IsOutOfNorm
        {
            get
            {
                // Computed lazily; if computing throws, the error is logged and the cache stays
                // null, so this read returns false and the next read retries.
                if (_isOutOfNorm == null)
                {
                    try
                    {
                        _isOutOfNorm = GetIsOutOfNorm();
                    }
                    catch (Exception e)
                    {
                        EventsLogger.Error(this, e, "{D173C666-8CA7-4D2D-9099-025D0C5FC655}");
                    }
                }

                return _isOutOfNorm.GetValueOrDefault();
            }
        }

        private bool GetIsOutOfNorm()
        {
            return _params.Values.ToList().Any(p => p?.Wrong == true);
        }

        public IEnumerable<Param> Params => _params.Values;

        public Param this[string index] => _params.TryGetValue(index, out var value) ? value : null;

        public int ParamsCount => _params.Count;

        public void RemoveParam(string paramId)
        {
            // Unknown ids are ignored; otherwise the param is unhooked, its Tag cleared, and any
            // special role it held (qualifier, NC, main) is undone.
            if (!_params.TryGetValue(paramId, out var param))
                return;
            if (param != null)
            {
                param.PropertyChanged -= ParamWrongChanged;
                param.Tag = null;
            }

            _params.TryRemove(paramId, out _);

            if (param.Info.DeviceNameQualifier)
            {
                _nameQualifierParam = null;
                param.PropertyChanged -= NameQualifierChanged;
                RaisePropertyChanged(nameof(Name));
            }
            _isOutOfNorm = null;
            RaisePropertyChanged(nameof(IsOutOfNorm));

            if (param == _ncParam)
            {
                _ncParam = null;
                RaisePropertyChanged(nameof(IsNotConnected));
            }

            // The first remaining param in dictionary order becomes the main param; with none
            // left, the removed one stays as main.
            if (this._param == param)
            {
                var firstParam = _params.FirstOrDefault();
                if (firstParam.Value != null)
                {
                    SetMainParam(firstParam.Value);
                }
            }


            // Detaches the param from every processor that references it; if the param owned a
            // processor, all remaining params are detached from it too, dropping its
            // subscriptions.
            _commentProcessor?.RemoveParam(param);
            _paramCommentProcessors.ToArray().ProcessAll(cp => cp.Value.RemoveParam(param));
            if (_paramCommentProcessors.TryGetValue(param, out var paramCommentProcessor))
            {
                _params.ToArray().ProcessAll(p => paramCommentProcessor.RemoveParam(p.Value));
            }
        }

        public void AddParam(Param param)
        {
            // A synthetic main param gives way to the first non-synthetic param added.
            if (this._param != null && this._param.Info.IsSyntetic && !param.Info.IsSyntetic)
            {
                SetMainParam(param);
            }

            // Common plus GrParam makes the param the group param; Common plus InfoParam makes it
            // the info group param.
            if (param.Info.Category.HasFlag(ParamCategory.Common) && param.Info.Category.HasFlag(ParamCategory.GrParam))
            {
                GroupParam = param;
            }
            if (param.Info.Category.HasFlag(ParamCategory.Common) && param.Info.Category.HasFlag(ParamCategory.InfoParam))
            {
                InfoGroupParam = param;
            }

            param.PropertyChanged += ParamWrongChanged;
            param.Tag = this;
            _params[param.Id.ParamId] = param;

            // Only the latest qualifier param is watched; the previous one's subscription is
            // dropped first.
            if (param.Info.DeviceNameQualifier)
            {
                if (_nameQualifierParam != null)
                {
                    _nameQualifierParam.PropertyChanged -= NameQualifierChanged;
                }
                _nameQualifierParam = param;
                param.PropertyChanged += NameQualifierChanged;
                RaisePropertyChanged(nameof(Name));
            }

            // The param with id "NC" drives IsNotConnected through its Wrong flag.
            if (param.Id.ParamId == "NC")
            {
                _ncParam = param;
                RaisePropertyChanged(nameof(IsNotConnected));
            }


            // Existing processors see the new param before its own processor is built.
            _commentProcessor?.AddParam(param);
            _paramCommentProcessors.ToArray().ProcessAll(cp => cp.Value.AddParam(param));

            if (param.Info.Comment != null)
            {
                // The new processor scans all current params, including this one, and writes its
                // result into param.Comment.
                var commentProcessor = new CommentProcessor(param.Info.Comment, e => param.Comment = e);
                _params
                    .Where(p => p.Value != null)
                    .ProcessAll(p => commentProcessor.AddParam(p.Value));
                _paramCommentProcessors[param] = commentProcessor;
            }
        }

        private void NameQualifierChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Assigned can alter the qualified name.
            if (e.PropertyName != nameof(Param.Assigned))
                return;
            RaisePropertyChanged(nameof(Name));
        }

        private void ParamWrongChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Param.Wrong))
                return;
            // Both status properties are raised because the NC param's Wrong flag also drives
            // IsNotConnected.
            _isOutOfNorm = null;
            RaisePropertyChanged(nameof(IsOutOfNorm), nameof(IsNotConnected));
        }

        public Param GroupParam
        {
            get => _groupParam;
            set => SetProperty(ref _groupParam, value);
        }


        public Param InfoGroupParam
        {
            get => _infoGroupParam;
            set => SetProperty(ref _infoGroupParam, value);
        }

        public string Comment
        {
            get => _comment;
            private set => SetProperty(ref _comment, value);
        }

        /// <summary>
        /// Изменяется на противоположное при каждом изменении статуса комментария каждого парамметра. Нужен, чтобы не подписываться на события всех параметров, в нужном месте.
        /// </summary>
        public bool Notifier
        {
            get => _notifier;
            set => SetProperty(ref _notifier, value);
        }

        public void KickNotifier()
        {
            // Each call flips the value, so PropertyChanged for Notifier fires every time whatever
            // the previous value was.
            Notifier = !Notifier;
        }

        public bool IsNotConnected => _ncParam != null && _ncParam.Wrong;

        /// <summary>
        /// True only when a qualifier param exists and its assigned value, read as a string, is
        /// non-empty.
        /// </summary>
        public bool IsNameQualified => !string.IsNullOrEmpty(_nameQualifierParam == null ? null : ParamValueHelper.GetValue<string>(_nameQualifierParam, p => p.Assigned));
    }
}
