using Xunit;

// Windows Forms under Mono (libgdiplus, fontconfig) is not safe to drive from several threads at
// once, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
