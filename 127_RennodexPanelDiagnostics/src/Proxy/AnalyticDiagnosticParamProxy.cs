/*
 * Flat, logic-free carrier for one analytic diagnostic parameter, held in
 * GlobalErrorSettingsProxy.AnalyticParams. Every property is set on its own, with no check that
 * Min is at most Max or that TimeMin is at most TimeMax.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.ModBusServer.Model.Analytic.Component;

namespace Rennodex.Panel.Diagnostics.Proxy
{
    public class AnalyticDiagnosticParamProxy
    {
        public int Index { get; set; }
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Typed as Bits, not the Helpers Bit enum used by DiagnosticParamProxy, so values cannot
        /// be copied between the two proxies without a conversion.
        /// </summary>
        public Bits Bit { get; set; }

        public bool IsActive { get; set; }

        public string Project { get; set; }            
        
        public bool HasProject { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public string ChannelId { get; set; }

        public double TimeMin { get; set; }

        public double TimeMax { get; set; }   
        
        public bool HasChannel { get; set; }

        public string ComponentName { get; set; }

        public ComponentParamValueCategory ValueCategory { get; set; }

        public bool HasComponent { get; set; }

        public string ValuePath { get; set; }  

        public string SamplingPlaceFilter { get; set; }           
        
        public bool HasProperty { get; set; }

        public int Occurrence { get; set; }           
        
        public string ValueName { get; set; }           
        
        public string FilterPath { get; set; }           
        
        public string FilterName { get; set; }           
        
        public string FilterValue { get; set; }

        public bool HasReport { get; set; }            
        
        /// <summary>
        /// Nullable, so an absent reading stays distinct from zero. No property has an initializer,
        /// so numbers start at 0, strings at null and flags at false.
        /// </summary>
        public double? CurrentValue { get; set; }

        public double? CurrentValueTo { get; set; }        

        public string CurrentText { get; set; }

        public bool IsError { get; set; }
    }
}
