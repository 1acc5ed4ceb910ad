/*
 * Extends the name-and-group component with a concentration value that is given at construction
 * and can be changed later.
 */
namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public class BasicComponent : ComponentBase
    {
        public double Concentration { get; set; }

        public BasicComponent(string name, string group,
            double concentration)
            : base(name, group)
        {
            Concentration = concentration;
        }
    }
}
