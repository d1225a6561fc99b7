using Xunit;

// the tests share one database and the request context: run them one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]
