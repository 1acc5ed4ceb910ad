using System;
using System.Collections.Generic;

namespace Rennodex.IO.ProjectAccess
{
    /// <summary>
    /// Injections of a project, usually in injection-time order.
    /// </summary>
    public class InjectionList : List<Injection>
    {
        public InjectionList()
        {
        }

        public InjectionList(IEnumerable<Injection> injections)
            : base(injections)
        {
        }

        /// <summary>
        /// The injection with this identifier, or null.
        /// </summary>
        public Injection Find(string identifier)
        {
            return Find(i => i.Identifier == identifier);
        }

        /// <summary>
        /// The values selector takes from the injections, each once, joined by separator.
        /// </summary>
        public string Format(string separator, Func<Injection, string> selector)
        {
            var values = new List<string>();
            foreach (Injection injection in this)
            {
                string value = selector(injection);
                if (!values.Contains(value)) values.Add(value);
            }
            return string.Join(separator, values);
        }

        /// <summary>
        /// The injections the filter accepts.
        /// </summary>
        public InjectionList Select(Predicate<Injection> filter)
        {
            return new InjectionList(FindAll(filter));
        }

        /// <summary>
        /// count injections from start on (fewer at the end of the list).
        /// </summary>
        public InjectionList GetRange(Injection start, int count)
        {
            int index = IndexOf(start);
            return new InjectionList(GetRange(index, Math.Min(count, Count - index)));
        }
    }
}
