using Xunit;

// Host and window tests point process-wide variables (XDG folders, PATH) at their own folders, and the engine is a
// singleton: test classes run one after another so that no test reads another's environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
