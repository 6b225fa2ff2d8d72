using Xunit;

// The tests drive one program, whose settings (BaseConfig.Instance), main loop and stand-in phones are the
// process's own: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
