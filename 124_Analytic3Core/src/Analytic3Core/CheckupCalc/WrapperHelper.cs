/*
 * Small helper types for the checkup calculation: a marker attribute, a peak paired with its
 * channel, and a bundle of height, area and time.
 */
using System;
using System.Windows;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
    class NonClearableAttribute : Attribute
    { }

    class PeakChannel
    {
        public Peak Peak
        { get; set; }

        public Channel Channel
        { get; set; }
    }

    class ParamsBundle
    {
        public double Height
        { get; set; }

        public double Area
        { get; set; }

        public double Time
        { get; set; }
    }
}
