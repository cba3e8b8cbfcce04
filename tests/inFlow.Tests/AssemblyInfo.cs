using Xunit;

// The tests share the registry of this machine, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
