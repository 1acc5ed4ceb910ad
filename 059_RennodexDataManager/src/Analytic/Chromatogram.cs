/*
 * Joins one injection record into a list of per-peak bundles. Each peak is paired with the
 * computed component and the component whose id equals the peak's component_id.
 */
using System;
using System.Collections.Generic;
using Analytic4.Model;
using System.Linq;

namespace Rennodex.DataManager.Analytic
{
    public class Chromatogram
    {
        private readonly A4InjectionData _injectionData;
        private readonly A4Method _method;
        private readonly List<ComponentBundle> _components = new List<ComponentBundle>();

        public Chromatogram(A4InjectionData injectionData, A4Method method)
        {
            _injectionData = injectionData;
            _method = method;
            
            // Missing peak, component or channel collections are read as empty, so a record
            // without peaks yields an empty Components list instead of an exception.
            var peaks = _injectionData.peaks?.values ?? Array.Empty<A4Peak>();
            var calcComponents = _injectionData.calc_components?.values ?? Array.Empty<A4CalcComponent>();
            var components = _injectionData.components?.values ?? Array.Empty<A4Component>();

            foreach (var peak in peaks)
            {
                // FirstOrDefault takes the first match and gives null when none exists. The bundle
                // is added either way, so Components holds exactly one entry per peak, in peak
                // order.
                var calc = calcComponents.FirstOrDefault(c => c.id == peak.component_id);
                var comp = components.FirstOrDefault(c => c.id == peak.component_id);
                var component = new ComponentBundle(peak, calc, comp);
                _components.Add(component);
            }
        }
        
        public A4Passport Passport => _injectionData.passport;

        public IList<ComponentBundle> Components => _components;
        
        public IList<A4Channel> Channels => _injectionData.channels?.values ?? Array.Empty<A4Channel>();

        /// <summary>
        /// Set by AnalyticDataManager on load and on every cache hit.
        /// </summary>
        public DateTime LastLoadTime { get; set; }
    }
}
