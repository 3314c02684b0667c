using Xunit;

// One game window at a time: the tests drive the game's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
