/*
 * Builds a comment string from the current values of params named in a template and pushes it
 * through a setter whenever one of them changes. The template is split on spaces and semicolons
 * into ParamIds; each slot starts as a placeholder param, is swapped for the real param by
 * AddParam and reset by RemoveParam.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator
{
    class CommentProcessor
    {
        private readonly Action<string> _commentSetter;
        private readonly Dictionary<string, Param> _commentParams = new();
        /// <summary>
        /// Placeholder for slots with no real param; its Assigned value is rendered in their place.
        /// </summary>
        private readonly Param _dummyParam = new("", 0, "", (ParamInfo)null, null);

        public CommentProcessor(string comment, Action<string> commentSetter)
        {
            _commentSetter = commentSetter;
            // For example, "A;B C" yields the slots A, B and C; a repeated name shares one slot.
            foreach (var str in comment.Split(' '))
            {
                foreach (var paramName in str.Split(';'))
                {
                    _commentParams[paramName] = _dummyParam;
                }
            }
        }

        public void AddParam(Param param)
        {
            // Only params named in the template are tracked; any of their property changes
            // triggers a rebuild.
            if (!_commentParams.ContainsKey(param.Id.ParamId))
            {
                return;
            }
            _commentParams[param.Id.ParamId] = param;
            param.PropertyChanged += ParamPropertyChanged;
            SetComment();
        }

        public void RemoveParam(Param param)
        {
            if (!_commentParams.ContainsKey(param.Id.ParamId))
            {
                return;
            }
            param.PropertyChanged -= ParamPropertyChanged;
            _commentParams[param.Id.ParamId] = _dummyParam;
            SetComment();
        }

        private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetComment();
        }

        private void SetComment()
        {
            // One value per slot, joined with single spaces in dictionary order.
            _commentSetter(string.Join(" ", _commentParams.Select(p => GetParamValue(p.Value))));
        }

        private string GetParamValue(Param param)
        {
            // An enum value becomes "DeviceId.ParamId._E<n>", e.g. "_E3"; an index past the names
            // gives ">>>", and other values use Convert.ToString.
            if (param.Info is EnumInfo enumInfo && param.Assigned != null)
            {
                int value = Convert.ToInt32(param.Assigned);
                if (value >= enumInfo.Names.Count)
                {
                    return ">>>";
                }
                return $"{param.Id.DeviceId}.{param.Info.Id.ParamId}._E{value.ToString()}";
            }
            return Convert.ToString(param.Assigned);
        }

        public Param[] GetCommentParams()
        {
            return _commentParams.Values.ToArray();
        }
    }
}
