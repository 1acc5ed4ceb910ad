/*
 * Collects distinct error messages in one lazily created shared instance, and Text joins them with
 * "\n".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Analytic3Core.CheckupCalc.Helpers
{
    class ErrorList
    {
        private static ErrorList _errorList;

        public static ErrorList Current
        {
            get { return _errorList ?? (_errorList = new ErrorList()); }
        }

        private readonly List<string> _errors = new List<string>();

        public void Add(string error)
        {
            // A repeated message is dropped, so each text appears once.
            if (_errors.Contains(error))
            {
                return;
            }
            _errors.Add(error);
        }

        public string Text
        {
            get
            {
                // Null rather than an empty string when nothing was added.
                return _errors.Any() ? string.Join("\n", _errors) : null;
            }
        }

        public void Clear()
        {
            _errors.Clear();
        }
    }
}
