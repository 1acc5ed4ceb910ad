/*
 * Wraps an untyped helper object. Settings is resolved at run time, so a helper that lacks it
 * fails only when the property is read.
 */
using System.Collections.Generic;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Analytic3Core.CheckupCalc.Helpers
{
    public class PluginHelper
    {
        private readonly dynamic _helper;

        public PluginHelper(dynamic helper)
        {
            _helper = helper;
        }

        public Dictionary<string, Extras> Settings { get { return _helper.Settings; } }
    }
}
