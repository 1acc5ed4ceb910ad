/*
 * Describes an MSD panel: MSDPanelComponents holds two mode flags and a list of components. Each
 * component has a name, a time, a window, and arrays of energies, precursors, masses and
 * sec_masses. MSDDebugRange is a min/max pair with no ordering check.
 */
namespace Analytic4.Model
{
    public class MSDPanelComponents
    {
        public bool q3 { get; set; }
        public bool tMRM { get; set; }

        public MSDPanelComponent[] components { get; set; }

        public A4Extra extra { get; set; }
    }

    public class MSDPanelComponent
    {
        public string name { get; set; }

        public double[] energy { get; set; }

        public double[] precursors { get; set; }

        public double[] masses { get; set; }

        public double[] sec_masses { get; set; }

        public double time { get; set; }

        public double window { get; set; }
    }

    public class MSDDebugRange
    {
        public double min { get; set; }
        public double max { get; set; }
    }
}
