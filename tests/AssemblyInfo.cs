using Xunit;

// The tests share the registry, the stand-ins' state files and Windows Forms' message loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
