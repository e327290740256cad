// One app on one device per process: the tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
