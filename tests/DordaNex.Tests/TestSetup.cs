using Xunit;

// The tests share the stand-in devices' addresses and the detection ports: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
