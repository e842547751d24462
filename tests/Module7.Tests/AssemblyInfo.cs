using Xunit;

// Prompts read Console.In and the host stand-ins hold one drawing, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
