using Xunit;

// The game's state is static (the loaded data, Anvil, the engine loop), as in Unity: the tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
