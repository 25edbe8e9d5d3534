using Xunit;

// The stand-in engine is one world per process (static player loop, singletons): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
