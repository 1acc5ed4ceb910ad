/*
 * Checks InstrumentStage's type converter: Ready converts to its localized resource text, while
 * Idle converts to its own member name.
 */
using System.ComponentModel;
using Rennodex.Panel.Common.Primitives;
using Xunit;

namespace Rennodex.Tests.Foundation;

public class InstrumentStageTests
{
    [Fact]
    public void StageTextComesFromResourcesAndFallsBackToMemberName()
    {
        var converter = TypeDescriptor.GetConverter(typeof(InstrumentStage));

        Assert.Equal("Готов", converter.ConvertToString(InstrumentStage.Ready));
        Assert.Equal(nameof(InstrumentStage.Idle), converter.ConvertToString(InstrumentStage.Idle));
    }
}
