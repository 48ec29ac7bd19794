// Test assembly settings: the stand-ins keep one static Unity world, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
