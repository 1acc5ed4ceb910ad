using System;
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.IO.ProjectAccess
{
    /// <summary>
    /// One chromatogram (injection) of a chromatography project with its identified components.
    /// </summary>
    public partial class Injection
    {
        public string Identifier { get; set; }
        public DateTime InjectionTime { get; set; }
        public int ProbeNumber { get; set; }
        public int AnalysisNumber { get; set; }
        public string Analyst { get; set; }
        public string Sample { get; set; }
        public string SamplingPlace { get; set; }
        public DateTime SamplingTime { get; set; }
        public double Volume { get; set; }
        public bool IsCalibration { get; set; }
        public string CalGroup { get; set; }
        /// <summary>
        /// Excluded from calculations by the user.
        /// </summary>
        public bool IsDisabled { get; set; }
        public ComponentList Components { get; private set; }
        /// <summary>
        /// Detector signals, filled by IProjectProvider.LoadChannels.
        /// </summary>
        public List<Channel> Channels { get; private set; }

        public Injection()
        {
            Components = new ComponentList(this);
            Channels = new List<Channel>();
        }

        /// <summary>
        /// The response a component is calibrated on.
        /// </summary>
        public enum ResponseType
        {
            Area,
            Height,
        }

        public enum DetectorType
        {
            TCD1,
            TCD2,
            TCD12,
            FID,
            ДПР,
        }

        public class DetectorInfo
        {
            public DetectorType DetectorType { get; set; }
        }

        /// <summary>
        /// Number, time and sample of the injection.
        /// </summary>
        public string ToStringFull()
        {
            return string.Format("№{0} {1} {2}", this, InjectionTime, Sample);
        }

        /// <summary>
        /// "analysis.probe", as the reports number chromatograms.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}", AnalysisNumber, ProbeNumber);
        }

        /// <summary>
        /// What stands for a component of an injection (the project's own, or a calculation's
        /// wrapper of it).
        /// </summary>
        public interface IComponent
        {
            string Name { get; set; }
            string Group { get; }
            double Concentration { get; set; }
        }

        /// <summary>
        /// A component of the injection as the data system identified and calculated it.
        /// </summary>
        public class Component : IComponent
        {
            public string Name { get; set; }
            public string Group { get; set; }
            public double Concentration { get; set; }
            public double ConcentrationPredefined { get; set; }
            public double ConcentrationMinimum { get; set; }
            public double ConcentrationMaximum { get; set; }
            public int Function { get; set; }
            public double[] FunctionFactors { get; set; }
            public double Uncertainty { get; set; }
            public double Response { get; set; }
            public double Area { get; set; }
            public double Height { get; set; }
            /// <summary>
            /// Identifier of the component in the project.
            /// </summary>
            public string Id { get; set; }
            /// <summary>
            /// Injections the component's graduation was built on.
            /// </summary>
            public string[] Graduation { get; set; }
            public IdentityMethod Detection { get; set; }
            public ResponseType ResponseType { get; set; }
            /// <summary>
            /// Peak window of the component, minutes.
            /// </summary>
            public double BeginTime { get; set; }
            public double EndTime { get; set; }
            public string SensorId { get; set; }
            public DetectorInfo DetectorInfo { get; set; }
            public Component Standart { get; set; }
            /// <summary>
            /// The injection whose list holds the component.
            /// </summary>
            public Injection Injection { get; set; }

            /// <summary>
            /// The calibration function as its kind.
            /// </summary>
            public TypeFunction TypeFunction { get { return (TypeFunction)Function; } }

            public Component()
            {
                Group = string.Empty;
                Function = -1;
                Graduation = new string[0];
                ConcentrationPredefined = ConcentrationMinimum = ConcentrationMaximum = Uncertainty = double.NaN;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Components of one injection.
        /// </summary>
        public class ComponentList : List<Component>
        {
            public Injection Injection { get; private set; }

            public ComponentList(Injection injection)
            {
                Injection = injection;
            }

            /// <summary>
            /// The component of that name (case ignored), or null.
            /// </summary>
            public Component Find(string name)
            {
                return Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            }

            public new void Add(Component component)
            {
                base.Add(component);
                component.Injection = Injection;
            }
        }
    }
}
