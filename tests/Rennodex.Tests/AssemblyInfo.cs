using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The programs under test share process-wide state (the event logger, profile storage) and fixed ports
// (discovery on UDP 2011), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// The GC emulator, once made, keeps UDP 2011 for the rest of the process: its tests run last, so the
// virtual liquid chromatograph's discovery test gets the port.
[assembly: TestCollectionOrderer("Rennodex.Tests.CollectionOrderer", "Rennodex.Tests")]

namespace Rennodex.Tests
{
    public class CollectionOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName.Contains("GcEmulator") ? 1 : 0);
    }
}
