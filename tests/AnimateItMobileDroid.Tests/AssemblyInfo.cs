using Xunit;

// One device at a time: the stand-in runs one device per process, and its console waits for the UI thread to settle.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
