/*
 * Checks that the object CreateCommonObject builds re-raises a change two levels deep. Outer holds
 * Inner, and Inner's Flow setter notifies through SetProperty. The built object is expected to
 * expose that value and raise its change as Outer_Inner_Flow.
 */
using System.ComponentModel;
using Rennodex.HPLC.Common.Helpers;
using Rennodex.Panel.Common.Helpers;
using Xunit;

namespace Rennodex.Tests.Plugins;

public class HplcCommonModelTests
{
    /// <summary>
    /// A change in a nested source is raised under the generated name, which carries the path.
    /// </summary>
    [Fact]
    public void NestedSourceChangeIsRaisedUnderItsGeneratedName()
    {
        var outer = new Outer();
        var common = new CommonModelFactory(null).CreateCommonObject(new[] { outer });
        var names = new List<string?>();
        common.PropertyChanged += (_, e) => names.Add(e.PropertyName);

        // This is the only change after subscribing, so exactly one event name is expected.
        outer.Inner.Flow = 2;

        Assert.NotNull(common.GetType().GetProperty("Outer_Inner_Flow"));
        Assert.Equal(new[] { "Outer_Inner_Flow" }, names);
    }

    public class Outer : NotifyPropertyChanged
    {
        public Inner Inner { get; } = new Inner();
    }

    public class Inner : NotifyPropertyChanged
    {
        private double _flow;
        public double Flow { get => _flow; set => SetProperty(ref _flow, value); }
    }
}
