using Xunit;

// The container keeps its settings in static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
