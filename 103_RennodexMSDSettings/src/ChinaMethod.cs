/*
 * Builds a method whose constructor puts one ready segment into Segments: IsTik and IsEnabled set,
 * and one scan over masses 50 to 300 with scan length 0.2.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

#pragma warning disable 1591
namespace Rennodex.MSD.Settings
{
    public class ChinaMethod:BaseSegment
    {
        List<ChinaSegment> _segments;

        public ChinaMethod() : base()
        {
            List<ChinaSegment> temp = new List<ChinaSegment>();
            ChinaSegment segment = new ChinaSegment
            {
                IsTik = true,
                IsEnabled = true,
                Name = "Полный ионный ток",
            };
            segment.Scans.Add(new Scan
            {
                Range = new RangeValue
                {
                    MinMass = 50d,
                    MaxMass = 300d,
                    ScanLength = 0.2,
                }
            });
            temp.Add(segment);
            // The Segments setter does no checking and raises no notification, so callers may
            // replace the whole list, including with null.
            Segments = temp;
        }

        public List<ChinaSegment> Segments
        {
            get { return _segments; }
            set { _segments = value; }
        }
    }
}
