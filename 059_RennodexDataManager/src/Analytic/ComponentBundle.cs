/*
 * Holds one peak together with its matching component and computed component, either of which may
 * be null.
 */
using Analytic4.Model;

namespace Rennodex.DataManager.Analytic
{
    public class ComponentBundle
    {
        private readonly A4Component _component;
        private readonly A4CalcComponent _calcComponent;
        private readonly A4Peak _peak;

        public ComponentBundle(A4Peak peak, A4CalcComponent calcComponent, A4Component component)
        {
            _peak = peak;
            _calcComponent = calcComponent;
            _component = component;
        }

        /// <summary>
        /// Chromatogram pairs these records by equal ids, so all three sources give the same text
        /// whenever they are present. The fallback chain only matters when the peak is null.
        /// </summary>
        public string Name => Component?.id ?? CalcComponent?.id ?? Peak?.component_id;

        public A4Peak Peak => _peak;

        public A4Component Component => _component;

        public A4CalcComponent CalcComponent => _calcComponent;
    }
}
