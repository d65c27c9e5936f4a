using Xunit;

// One test at a time: each data layer keeps a worker thread busy, and the timing tests need the rest.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
