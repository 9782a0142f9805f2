using Xunit;

// GUI tests create forms and the Office tests use Mono's registry: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
