/*
 * Data-holder classes describing a recorded channel. A4Channels wraps an array of A4Channel plus
 * shared extra slots. Each channel carries its identity, flags, detector and build info, sample
 * metadata and the sample arrays. None of the classes contain logic: every member is a public
 * get/set auto-property, so any consumer can populate or replace it. Nullable flags and numbers
 * keep "not supplied" apart from false or zero.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4Channels
    {
        public A4Channel[] values { get; set; }

        public A4Extra extra { get; set; }
    }
    public class A4Channel
    {
        public string id { get; set; }

        public string name { get; set; }

        public bool? is_integrable { get; set; }

        public bool? is_permanent { get; set; }

        public bool? is_peak_points_edited { get; set; }

        public A4ChannelInfo info { get; set; }

        public A4SamplesInfo samples_info { get; set; }

        /// <summary>
        /// Elements are double?, so a single sample can be null without losing its position in the
        /// array.
        /// </summary>
        public double?[] samples_data { get; set; }

        public double?[] samples_data_x { get; set; }

        public A4ChannelExtra extra { get; set; }
    }

    /// <summary>
    /// Inherits every generic number and string slot of A4Extra and adds markers, so it can be
    /// assigned wherever an A4Extra is expected.
    /// </summary>
    public class A4ChannelExtra : A4Extra
    {
        public A4ChannelMarker[] markers { get; set; }
    }

    public class A4ChannelMarker
    {
        public string id { get; set; }

        public string type { get; set; }

        public double? time { get; set; }
        
        public string text { get; set; }
        
        public string full_text { get; set; }

        public int? color { get; set; }

        /// <summary>
        /// start_percent and end_percent are plain nullable doubles; no range or ordering between
        /// them is enforced here.
        /// </summary>
        public double? start_percent { get; set; }
    
        public double? end_percent { get; set; }
    }

    public class A4SamplesInfo
    {
        public double? start_time { get; set; }

        public double? frequency { get; set; }

        public string response_unit { get; set; }

        public A4SamplesInfoExtra extra { get; set; }
    }

    public class A4SamplesInfoExtra : A4Extra
    {
        /// <summary>
        /// haveXValues is a non-nullable bool, so it reads false when never set, while msdScanIds
        /// stays null until assigned.
        /// </summary>
        public bool haveXValues { get; set; }

        public int[] msdScanIds { get; set; }
    }

    public class A4ChannelInfo
    {
        /// <summary>
        /// detector, q3BuildInfo and dmdInfo are independent references; nothing here requires
        /// exactly one of them to be set.
        /// </summary>
        public A4DetectorInfo detector { get; set; }
        public A4MSDQ3BuildInfo q3BuildInfo { get; set; }
        public A4DMDInfo dmdInfo { get; set; }
        public string original_id { get; set; }
        public A4Extra extra { get; set; }
    }

    public class DeltaValue
    {
        public double? value { get; set; }

        public double? delta { get; set; }
    }

    public class PercentValue
    {
        public double? value { get; set; }

        public double? percent { get; set; }
    }

    /// <summary>
    /// Groups three points (begin, top, end), each of which may be null, and each Point may in turn
    /// have a null x or y.
    /// </summary>
    public class A4PeakPoints
    {
        public Point begin { get; set; }
        public Point top { get; set; }
        public Point end { get; set; }
    }

    public class Point
    {
        public double? x { get; set; }
        
        public double? y { get; set; }
    }
}
