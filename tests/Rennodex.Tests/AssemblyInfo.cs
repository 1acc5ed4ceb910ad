using Xunit;

// The programs under test share process-wide state (the event logger, profile storage) and fixed ports
// (discovery on UDP 2011), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
