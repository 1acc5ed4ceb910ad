using System;
using Rennodex.Panel3.Maintenance.Properties;

namespace Rennodex.Panel3.Maintenance.Operations
{
    [Serializable]
    public class ParameterOperation : EventMaintenanceOperation
    {
        /// <summary>
        /// Units come from resources when the object is created, so they follow the culture at that
        /// moment.
        /// </summary>
        public override string Units => _units;
        
        private readonly string _units = Resources.ParameterOperation__units;
    }
}
