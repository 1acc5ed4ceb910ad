/*
 * Ties a maintenance operation to a counter: Current, Units, Description and Instruction are read
 * from the attached counter, converted through its unit, and Current ignores writes. Attaching a
 * counter moves the change subscription from the old counter to the new one and relays its changes
 * as Current and IsSignaled notifications.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.Panel.Common;

namespace Rennodex.Panel3.Maintenance.Operations;

[Serializable]
public class MsdMaintenanceOperation : EventMaintenanceOperation
{
    private IMsdCounter? _counter;
    private string? _counterId;
    /// <summary>
    /// -1 marks a limit not yet set; attaching a counter replaces it with the counter's converted
    /// DefaultMax.
    /// </summary>
    private int _limit = -1;

    [XmlIgnore]
    public IMsdCounter? Counter
    {
        get => _counter;
        set
        {
            if (_counter is not null)
                _counter.PropertyChanged -= CounterPropertyChanged;

            _counter = value;

            if (_counter is null)
                return;
            
            _counter.PropertyChanged += CounterPropertyChanged;

            // Only an unset limit is filled, so a limit loaded from XML before the counter is
            // attached is kept.
            if (Limit == -1)
                Limit = Counter!.Unit.Convert(Counter.DefaultMax);

            RaisePropertyChanged(nameof(Counter), nameof(Current), nameof(IsSignaled));
        }
    }

    private void CounterPropertyChanged(object? sender, PropertyChangedEventArgs e) =>
        RaisePropertyChanged(nameof(Current), nameof(IsSignaled));

    public override int Limit
    {
        get => _limit;
        set => SetProperty(ref _limit, value);
    }
    
    public override int Current
    {
        get => _counter?.Unit.Convert(_counter.Value) ?? 0;
        // Writes are dropped, so the inherited RaiseEvent has no effect on the value.
        set { }
    }

    [XmlIgnore]
    public override string? Units => Counter?.Unit.Name;
    
    /// <summary>
    /// Uses &gt;= instead of the base's equality because the counter value is not capped at Limit.
    /// </summary>
    public override bool IsSignaled =>
        IsActive && Counter is not null && Current >= Limit;

    /// <summary>
    /// Resets the counter itself; with no counter this does nothing.
    /// </summary>
    public override void Reset() =>
        Counter?.Reset();

    [XmlIgnore]
    public override string? Description => Counter?.Name;

    [XmlIgnore]
    public override string? Instruction => Counter?.Action;

    public string? CounterId
    {
        get => _counterId;
        set => SetProperty(ref _counterId, value);
    }
}
