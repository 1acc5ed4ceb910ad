/*
 * Lists thirteen reference masses as named constants, together with a read-only list of all of
 * them in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public static class FavoriteMass
    {
        public const double M69 = 68.99;
        public const double M100 = 99.99;
        public const double M114 = 114.00;
        public const double M119 = 118.99;
        public const double M131 = 130.99;
        public const double M169 = 168.99;
        public const double M219 = 218.99;
        public const double M264 = 263.99;
        public const double M283 = 282.99;
        public const double M414 = 413.98;
        public const double M452 = 451.97;
        public const double M502 = 501.97;
        public const double M614 = 613.96;

        /// <summary>
        /// Each read builds a new array wrapped by Array.AsReadOnly, so callers get a list that
        /// cannot be modified and that is not shared with other callers.
        /// </summary>
        public static IList<double> Items
            => Array.AsReadOnly(new[]{
                M69, M100, M114, M119, M131, M169, M219, M264, M283, M414, M452, M502, M614
            });
    }
}
