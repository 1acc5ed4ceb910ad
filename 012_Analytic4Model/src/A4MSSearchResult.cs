/*
 * Results of an MS search. A4MSSearchResult holds the settings used, an optional mass range and a
 * list of triangles. Each A4MSTriangle groups per-mass ionoPeaks, one signal and several noise
 * marker ranges, candidate NISTComponent entries, masses and abound arrays, a time span and reper
 * values. A4MSQualityAnalyseSettings splits into integration settings, which hold thresholds plus
 * optional mass and time filters, and triangle settings.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4MSSearchResult
    {
        public A4MSQualityAnalyseSettings settings { get; set; }
        public A4MSTriangle[] triangles { get; set; }
        public double? startMass { get; set; }
        public double? endMass { get; set; }
    }

    public class A4MSTriangleMarker
    {
        public double? left { get; set; }

        public double? right { get; set; }
    }

    public class A4MSTriangleInfo
    {
        public A4MSTriangleMarker signal { get; set; }

        /// <summary>
        /// noise is an array while signal is a single marker, so a triangle can carry several noise
        /// ranges.
        /// </summary>
        public A4MSTriangleMarker[] noise { get; set; }
    }

    public class A4MSTriangle
    {
        public A4MSIonoPeak[] ionoPeaks { get; set; }

        public A4MSTriangleInfo info { get; set; }

        public double? max { get; set; }

        public NISTComponent[] components { get; set; }

        public int candidateNumber { get; set; }

        /// <summary>
        /// masses and abound are uint arrays; nothing here requires them to have equal length.
        /// </summary>
        public uint[] masses { get; set; }

        public uint[] abound { get; set; }

        /// <summary>
        /// minTime and maxTime are non-nullable, unlike left and right, so an unset triangle
        /// reports a span from 0 to 0.
        /// </summary>
        public double minTime { get; set; }

        public double maxTime { get; set; }

        public double? reperTime { get; set; }

        public double? left { get; set; }

        public double? right { get; set; }
        
        public double? reperHeight { get; set; }
        /// <summary>
        /// reperMass is a non-nullable int that defaults to 0, while reperHeight and reperWidth are
        /// nullable doubles.
        /// </summary>
        public int reperMass { get; set; }
        public double? reperWidth { get; set; }
    }
    public class NISTComponent
    {
        public int id { get; set; }

        public int casId { get; set; }

        public NISTName name { get; set; }

        public double? prob { get; set; }

        public int match { get; set; }

        public int rmatch { get; set; }

        public string lib { get; set; }
    }

    public class NISTName
    {
        public string name { get; set; }

        public string searchName { get; set; }
    }

    public class A4MSIonoPeak
    {
        public A4PeakPoints points { get; set; }
        public int mass { get; set; }
    }
    public class A4MSQualityAnalyseSettings
    {
        public A4MSIntegrationSettings integrationSettings { get; set; }
        public A4MSTriangleSettings triangleSettings { get; set; }
    }
    public class A4MSIntegrationSettings
    {
        public double? minHeight { get; set; }

        public double? width { get; set; }

        public double? threshold { get; set; }

        public double? asymmetry { get; set; }

        public double? plateau { get; set; }

        public double? basis { get; set; }

        /// <summary>
        /// useMassFilter and useTimeFilter are non-nullable and default to false. The nullable
        /// bounds next to each are separate values, and nothing here requires the minimum to be
        /// below the maximum.
        /// </summary>
        public bool useMassFilter { get; set; }

        public double? minMass { get; set; }

        public double? maxMass { get; set; }

        public bool useTimeFilter { get; set; }

        public double? minTime { get; set; }

        public double? maxTime { get; set; }
    }

    public class A4MSTriangleSettings
    {
        public bool useImprovedSpectr { get; set; }
        /// <summary>
        /// A string tagged with a ScriptTypes category; useImprovedSpectr is held separately as a
        /// bool.
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.ImprovedSpectrType)]
        public string improvedSpectrType { get; set; }
        public double? percentHeight { get; set; }
        public double? percentLeft { get; set; }
        public double? percentRight { get; set; }
    }
}
