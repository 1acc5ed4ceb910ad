/*
 * Holds one component's name, retention time, window width, support masses and mass, with mass
 * changeable only through the interface.
 */
namespace Rennodex.A4MSD.ChannelBuilder.BuilderClasses
{
    public class ChinaComponent : IChinaComponent
    {
        public ChinaComponent(double mass)
        {
            this.Mass = mass;
        }

        /// <summary>
        /// Copies every property except mass from the source; the support-mass array is the same
        /// array, not a copy.
        /// </summary>
        public ChinaComponent(ChinaComponent component, double mass) : this(mass) 
        {
            this.Name = component.Name;
            this.RetentionTime = component.RetentionTime;
            this.WindowWidth = component.WindowWidth;
            this.SupportMass = component.SupportMass;
        }

        public string Name { get; set; }

        public double RetentionTime { get; set; }

        public double WindowWidth { get; set; }

        public double Mass { get; private set; }

        public double[] SupportMass { get; set; }

        /// <summary>
        /// Explicit implementation, so callers must cast to IChinaComponent to change Mass.
        /// </summary>
        void IChinaComponent.SetMass(double value)
        {
            this.Mass = value;
        }
    }
}
