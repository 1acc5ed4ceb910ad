/*
 * Abstract base for all maintenance operations, giving each instance a new 32-hex-digit id that
 * deserialization can overwrite, and leaving IsSignaled and Reset to subclasses. The XmlInclude
 * list lets the serializer write and read derived types through base-typed references. Description
 * and Instruction are getter-only and kept out of XML.
 */
using Rennodex.Panel.Common.Helpers;
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Rennodex.Panel3.Maintenance.Operations
{
    [Serializable]
    [XmlInclude(typeof(StartOperation))]
    [XmlInclude(typeof(ParameterOperation))]
    [XmlInclude(typeof(MaintenanceOperation))]
    [XmlInclude(typeof(TimeMaintenanceOperation))]
    [XmlInclude(typeof(EventMaintenanceOperation))]
    [XmlInclude(typeof(SignalMaintenanceOperation))]
    [XmlInclude(typeof(MsdMaintenanceOperation))]
    [DebuggerDisplay("MaintenanceOperation = {Description}")]
    public abstract class MaintenanceOperation : NotifyPropertyChanged
    {
        public string OperationId { get; set; } = Guid.NewGuid().ToString("N");

        [XmlIgnore]
        public abstract bool IsSignaled { get; }

        [XmlIgnore]
        public virtual string? Description { get; }

        [XmlIgnore]
        public virtual string? Instruction { get; }

        private string? _description;
        private string? _instruction;
        
        public abstract void Reset();
    }
}
