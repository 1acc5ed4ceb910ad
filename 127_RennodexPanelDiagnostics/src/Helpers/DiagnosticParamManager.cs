/*
 * When the class is first used, it builds one instance of each non-abstract DiagnosticParam
 * subclass in the same assembly, found by reflection and created with its parameterless
 * constructor; Params returns that shared array.
 */
using System;
using System.Linq;
using System.Reflection;

using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.Diagnostics.Helpers
{
    public static class DiagnosticParamManager
    {
        private static readonly DiagnosticParam[] _params =
            Assembly.GetAssembly(typeof(DiagnosticParam)).GetTypes()
                .Where(t => t.IsSubclassOf(typeof(DiagnosticParam)) && !t.IsAbstract)
                .Select(Activator.CreateInstance)
                .OfType<DiagnosticParam>()
                .ToArray();

        public static DiagnosticParam[] Params => _params;
    }
}
